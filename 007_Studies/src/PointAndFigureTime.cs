/*
 * Defines a point-and-figure study that does no calculation of its own. It hands the cache's high,
 * low and direction series straight to three point-and-figure lines. The constructor sets a
 * three-box reversal on closing prices, and the up and down color properties map to the high and
 * low lines.
 */
using SelreVel.Core.API.TSC;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// The Point & Figure Study is calculated with respect to chart time (not session time).
    /// </summary>
    [DataContract, Primitive(true)]
    public class PointAndFigureStudy : Study
    {
        public PointAndFigureStudy()
            : base()
        {
            var param = new PointAndFigureParameters();
            param.Reversal = 3;
            param.Method = BarWidthVal.PointAndFigureMethod.CLOSE;  
            Parameters = param;
            Lines.AddRange(new StudyLine[] {
                new StudyLine(Resources.High, 1, ThemeColor.Blue, PlotType.PointAndFigure),
                new StudyLine(Resources.Low, 1, ThemeColor.Purple, PlotType.PointAndFigure), 
                new DirectionLine(Resources.Direction, 1, ThemeColor.Black, PlotType.PointAndFigure),
            });
        }

        public override int BarPitch { get { return 6; } }

        /// <summary>
        /// Low is the line returned as the study's main line.
        /// </summary>
        public override StudyLine Line { get { return Low; } }
        #region Public Properties
        [Browsable(false)]
        public StudyLine High { get { return Lines[0]; } }
        [Browsable(false)]
        public StudyLine Low { get { return Lines[1]; } }
        [Browsable(false)]
        public DirectionLine Direction { get { return (DirectionLine)Lines[2]; } }
        #endregion

        #region Extra public properties used when Serializing
        /// <summary>
        /// These are not serialized themselves; they read and write the High and Low line colors.
        /// </summary>
        [IgnoreDataMember]
        public ThemeColor UpColor { get { return High.Color; } set { High.Color = value; } }
        [IgnoreDataMember]
        public ThemeColor DownColor { get { return Low.Color; } set { Low.Color = value; } }
        #endregion

        /// <summary>
        /// The cache series are assigned directly, with no NaN handling or other processing here.
        /// </summary>
        public override void Calculate(StudyCache cache)
        {
            High.DataArray = cache.HighSeries;
            Low.DataArray = cache.LowSeries;
            Direction.DirectionArray = cache.DirectionSeries;
        }
    }
}
