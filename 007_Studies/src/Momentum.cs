/*
 * Computes momentum as each valid value minus the valid value a set number of valid bars earlier,
 * with a dashed zero line and up/down coloring. The instance Calculate reads the series chosen by
 * MomentumParameters.Price and calls the static overload, passing the period as both lookback and
 * delay. NaN bars are skipped when counting back, so gaps do not shorten the lookback. The output
 * list always has the same length as the input.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Windows.Media;
using SelreVel.Logging;

namespace SelreVel.Studies
{
    [DataContract]
    [ApplicationCategory("MarketVelocity")]
    [ApplicationCategory("OverboughtOversold")]
    public class Momentum : Study
    {
        #region Constructor

        public Momentum()
        {
            DefaultScale = Core.API.Price.AspenScale.AspenScaleDecimal4;
            Parameters = new MomentumParameters();
            Lines.AddRange(new StudyLine[] 
            {
                new StudyLine(Studies.Properties.Resources.Mtm, 1, ThemeColor.Dark4, PlotType.Line),
                new HorizontalLine(Studies.Properties.Resources.Zero, 0, ThemeColor.Dark11, DashStyles.Dash),
            });

            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.ChartDropDown1;
            Lines[0].DownColor = ThemeColor.ChartDropDown5;

        }
        #endregion

        #region Method

        public override void Calculate(StudyCache cache)
        {
            MomentumParameters par = (MomentumParameters)Parameters;
            // par.Delay returns the period, so the first period output bars are masked with NaN.
            Line.DataArray = Calculate(cache.GetDataSeries(this, par.Price),
                par.Period, par.Delay);
            Function.SetDisplayColor(Line, true, 0);
        }

        public static IList<double> Calculate(IList<double> input, int period)
        {
            // The period doubles as the delay, so the output starts with period NaN entries.
            return Calculate(input, period, period);
        }

        public static IList<double> Calculate(IList<double> input, int period, int delay)
        {
            if (input == null)
                return null;

            int cnt = input.Count;
            List<double> output = new List<double>(cnt);

            int i;
            double procVal = double.NaN;
            // Emits NaN up to and including the first non-NaN input, which becomes the first
            // reference value. Each of these bars also uses up one step of the delay.
            for (i = 0; i < cnt && double.IsNaN(procVal); i++)
            {
                procVal = input[i];
                if (delay > 0) delay--;
                output.Add(double.NaN);
            }

            // preVale points just past the current reference value and is advanced to fetch the
            // next one.
            int preVale = i;
            double procCnt = 0;
            for (; i < cnt; i++)
            {
                double ans;
                if (!double.IsNaN(input[i]))
                {
                    procCnt += 1;
                    // For example, with period 3 and input [1, 2, 3, 4, 5]: bars 0 to 2 give NaN,
                    // bar 3 gives 4 − 1 = 3, and the reference moves to 2. Bar 4 then gives 5 − 2
                    // = 3.
                    if (procCnt >= period)
                    {
                        ans = input[i] - procVal;
                        // Moves the reference forward to the next non-NaN input, so it stays the
                        // value that lies a period of valid bars behind.
                        do { procVal = input[preVale++]; } while (double.IsNaN(procVal));
                    }
                    else
                    {
                        ans = double.NaN;
                    }
                }
                else
                {
                    ans = double.NaN;
                }

                // While the delay remains, a computed value is still replaced by NaN.
                if (delay > 0)
                {
                    output.Add(double.NaN);
                    delay--;
                }
                else
                {
                    output.Add(ans);
                }
            }

            return output;
        }
        #endregion
    }

    [DataContract]
    public class MomentumParameters : StudyParameters
    {
        private int period = 10;
        private DataSeries price = DataSeries.FirstStudy;

        [DataMember]
        public int Period
        {
            get
            {
                return period;
            }
            set
            {
                // Values of zero or less are ignored, and the previous period is kept.
                if (value > 0)
                    period = value;
            }
        }

        [DataMember]
        public DataSeries Price
        {
            get
            {
                return price;
            }
            set
            {
                price = value;
            }
        }

        /// <summary>
        /// Warm-up equals the period, and the instance Calculate also uses this value as its NaN
        /// delay.
        /// </summary>
        public override int Delay
        {
            get
            {
                return period;
            }
        }

        public override string ToString()
        {
            return period.ToString();
        }

        public override string GetParamValueLabel()
        {
            return Period.ToString();
        }
    }
}
