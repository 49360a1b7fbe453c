/*
 * Displays price bars by exposing four lines: open, high, low and close. Calculate takes each
 * line's data array straight from the cache's matching price series. The index constants fix each
 * line's slot in Lines, so the constructor must add the lines in exactly that order. The colour
 * properties write through to the lines: UpColor covers high and open, and DownColor covers low
 * and close. The bar-visibility properties turn a boolean into each line's PlotType.
 */
using SelreVel;
using SelreVel.ComponentModel;
using SelreVel.Windows.Media;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
    /// <summary>
    /// Class representing Bar Study.
    /// </summary>
    [DataContract]
    [Primitive(true)]
    [TypeConverter(typeof(LocalizableTypeConverter))]
    public class BarStudy : Study
    {
        /// <summary>
        /// The close line is the study's main line, so anything reading Line sees the close series.
        /// </summary>
        public override StudyLine Line
        {
            get { return this.Close; }
        }

        #region lines

        /// <summary>
        /// These are slot positions in Lines, from Open at 0 to Close at 3. They match the order in
        /// which the constructor adds the four StudyLine objects.
        /// </summary>
        private static int OPEN = 0, HIGH = 1, LOW = 2, CLOSE = 3;
        [IgnoreDataMember]
        [Browsable(false)]
        public StudyLine High
        {
            get { return this.Lines[HIGH]; }
        }

        [IgnoreDataMember]
        [Browsable(false)]
        public StudyLine Low
        {
            get { return this.Lines[LOW]; }
        }

        [IgnoreDataMember]
        [Browsable(false)]
        public StudyLine Open
        {
            get { return this.Lines[OPEN]; }
        }

        [IgnoreDataMember]
        [Browsable(false)]
        public StudyLine Close
        {
            get { return this.Lines[CLOSE]; }
        }

        [IgnoreDataMember]
        public bool DrawBar
        {
            // True when any one of the four lines plots as bars. Hiding only open and close
            // therefore still leaves the bar drawn through high and low.
            get { return this.High.IsBars || this.Low.IsBars || this.Open.IsBars || this.Close.IsBars; }
        }

        [IgnoreDataMember]
        public bool DrawOpen
        {
            get
            {
                return this.Open.IsBars;
            }
            set
            {
                // Turning the flag off sets NotDrawn rather than removing the line, so the line
                // keeps its slot and its data.
                this.Open.PlotType = value ?
                    PlotType.Bars : PlotType.NotDrawn;
            }
        }

        [IgnoreDataMember]
        public bool DrawClose
        {
            get
            {
                return this.Close.IsBars;
            }
            set
            {
                this.Close.PlotType = value ?
                    PlotType.Bars : PlotType.NotDrawn;
            }
        }

        [IgnoreDataMember]
        public ThemeColor UpColor
        {
            get
            {
                return this.High.Color;
            }
            set
            {
                // High and open share the up colour. Setting this after OpenColor overwrites the
                // open line's own colour.
                this.High.Color = value;
                this.Open.Color = value;
            }
        }

        [IgnoreDataMember]
        public ThemeColor DownColor
        {
            get
            {
                return this.Low.Color;
            }
            set
            {
                // Low and close share the down colour. Setting this after CloseColor overwrites
                // the close line's own colour.
                this.Low.Color = value;
                this.Close.Color = value;
            }
        }

        [IgnoreDataMember]
        public ThemeColor OpenColor
        {
            get
            {
                return this.Open.Color;
            }
            set
            {
                this.Open.Color = value;
            }
        }

        [IgnoreDataMember]
        public ThemeColor CloseColor
        {
            get
            {
                return this.Close.Color;
            }
            set
            {
                this.Close.Color = value;
            }
        }

        #endregion

        /// <summary>
        /// Constructs Bar Study.
        /// </summary>
        public BarStudy()
        {
            Lines.AddRange(new StudyLine[]
            {
                new StudyLine(Resources.Open, 1, ThemeColor.Typ1Color15, PlotType.Bars),
                new StudyLine(Resources.High, 1, ThemeColor.Typ1Color15, PlotType.Bars),
                new StudyLine(Resources.Low, 1, ThemeColor.Typ1Color15, PlotType.Bars),
                new StudyLine(Resources.Close, 1, ThemeColor.Typ1Color15, PlotType.Bars),
            });

            // Order matters here: UpColor colours open and DownColor colours close, replacing the
            // Typ1Color15 given to all four lines above.
            this.UpColor = ThemeColor.Typ1Color11;
            this.DownColor = ThemeColor.Typ1Color12;
            this.Close.CurrentLabel = Resources.Last;
        }

        public override void Calculate(StudyCache cache)
        {
            // No values are computed; each line simply takes the matching series from the cache.
            this.High.DataArray = cache.HighSeries;
            this.Low.DataArray = cache.LowSeries;
            this.Open.DataArray = cache.OpenSeries;
            this.Close.DataArray = cache.CloseSeries;
        }
    }
}
