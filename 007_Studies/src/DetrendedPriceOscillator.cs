/*
 * Computes the detrended price oscillator. From each price it subtracts the simple moving average
 * of Period bars taken from Period / 2 + 1 bars earlier. The result is plotted on a line with
 * separate up and down colors against a zero guide line. The parameters class rejects non-positive
 * periods and reports a delay covering the averaging window plus the backward shift.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using SelreVel.Core.API.Price;

using SelreVel.Utilities;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    [DataContract]
    public class DetrendedPriceOscillator : Study
    {
        public DetrendedPriceOscillator()            
        {
            this.Parameters = new DetrendedPriceOscillatorParameters();
            this.DefaultScale = AspenScale.AspenScaleDecimal4;

            this.Lines.AddRange(new StudyLine[]
				{
					new StudyLine(Studies.Properties.Resources.Dpo, 1, (ThemeColor)16, PlotType.Line),
                    new HorizontalLine(Studies.Properties.Resources.Zero, 0, (ThemeColor)11, DashStyles.Dash)                  
				});
            // The oscillator line gets distinct up and down colors. Function.SetDisplayColor is
            // applied to this line after each calculation.
            this.Lines[0].UseDownColor = true;
            this.Lines[0].Color = (ThemeColor)9;
            this.Lines[0].DownColor = (ThemeColor)13;
        }

        #region implementation    

        public override void Calculate(StudyCache cache)
        {
            DetrendedPriceOscillatorParameters config = (DetrendedPriceOscillatorParameters)this.Parameters;

            IList<double> field = cache.GetDataSeries(this, config.Price);

            if (field == null)
            {
                this.Line.DataArray = null;
                return;
            }
            int count = field.Count;

            var data = new List<double>(count);

            var period = config.Period;
            // The shift uses integer division: the default period of 20 gives 20 / 2 + 1 = 11, and
            // 15 gives 8.
            var plotPeriod = period / 2 + 1; //plot out 14 SMA 8 periods back

            // The average is computed over the whole series once and then indexed backwards by
            // plotPeriod inside the loop.
            var average = MovingAverage.CalculateMovingAverage(field, MovingAverageType.Simple, period, config.GapFill); 
                                 
            for (var currentIndex = 0; currentIndex < count; currentIndex++)
            {
                double currentdata = field[currentIndex];
                double dataValue;
                if (!double.IsNaN(currentdata))
                {
                    // The first plotPeriod bars have no earlier average to use and output NaN.
                    // With period 20, bar 30 subtracts average[19].
                    if ((currentIndex - plotPeriod) >= 0)
                    {
                        dataValue = (currentdata - average[currentIndex - plotPeriod]);
                    }
                    else
                    {
                        dataValue = double.NaN;
                    }
                }
                else
                {
                    // A NaN price outputs NaN and still adds an entry, so output indices stay
                    // aligned with the input.
                    dataValue = double.NaN;
                }

                data.Add(dataValue);
            }
            this.Line.DataArray = data;
            Function.SetDisplayColor(this.Line, true, 0);
        }

        #endregion implementation
    }

    [DataContract]
    public class DetrendedPriceOscillatorParameters : StudyParameters
    {
        [DataMember]
        public int Period
        {
            get { return this.period; }
            set 
            {
                // Zero or negative periods are ignored and the previous period is kept.
                if (value > 0)
                {
                    this.period = value;
                }
            }
        }
        [DataMember]
        public DataSeries Price
        {
            get { return this.price; }
            set { this.price = value; }
        }

        private int period = 20;
        private DataSeries price = DataSeries.FirstStudy;

        public override int Delay
        {
            // The delay for period 20 is 20 + 10 + 1 = 31, which covers the window plus the shift.
            get { return this.period + this.period / 2 + 1; }
        }

        public override string ToString()
        {
            return this.period.ToString();
        }

        public override string GetParamValueLabel()
        {
            return this.Period.ToString();
        }
    }
}
