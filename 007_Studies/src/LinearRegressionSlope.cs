/*
 * Computes a rolling linear regression slope over a chosen input series and plots it as one line
 * with separate up and down colors. The static Calculate gets six windowed sums from
 * LinearRegression.CalculateSumOfSquares and turns each position into x / y. It emits NaN where a
 * checked sum is NaN or a divisor is zero. The instance Calculate takes the input series and
 * period from LinearRegressionSlopeParameters, whose setter keeps the period above zero and whose
 * Delay reports that period.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using SelreVel.Studies;

namespace SelreVel.Studies
{
    /// <summary>
    /// Linear Regression Slope Indicator
    /// </summary>
    [DataContract]
    public class LinearRegressionSlope : Study
    {
        /// <summary>
        /// Linear Regression Slope ctor
        /// </summary>
        public LinearRegressionSlope()
        {
            Parameters = new LinearRegressionSlopeParameters();
            DefaultScale = AspenScale.AspenScaleDecimal2;

            Lines.Add(new StudyLine(Resources.LSlope, 1f, ThemeColor.LimeGreen, PlotType.Line));
            // Color is overwritten right after construction, so the line draws dark green for up
            // values and red for down ones, and the LimeGreen passed to the constructor does not
            // show.
            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.DarkGreen;
            Lines[0].DownColor = ThemeColor.Red;
        }

        /// <summary>
        /// Perform calculations.
        /// </summary>
        /// <param name="cache">StudyCache</param>
        public override void Calculate(StudyCache cache)
        {
            LinearRegressionSlopeParameters parms = (LinearRegressionSlopeParameters)Parameters;

            // A null return from the static Calculate leaves the line with no data.
            Line.DataArray = Calculate(cache.GetDataSeries(this, parms.Price), parms.Period);

            Function.SetDisplayColor(Line, true);
        }

        /// <summary>
        /// LinearRegressionSlope
        /// </summary>
        /// <param name="input">Input</param>
        /// <param name="period">Period</param>
        public static List<double> Calculate(IList<double> input, int period)
        {
            // Null input yields null rather than an empty list.
            if (input == null)
                return null;

            List<double> sumXSqr = null;
            List<double> sumY = null;
            List<double> sumXSqrY = null;
            List<double> sumX = null;
            List<double> sumXY = null;
            List<double> sumX2 = null;

            // The six lists are filled through ref, and if any is left null the whole result is
            // null.
            LinearRegression.CalculateSumOfSquares(input, period, ref sumXSqr, ref sumX, ref sumXY, ref sumY, ref sumXSqrY, ref sumX2);
            //
            // check the pointers
            if (sumXSqr == null || sumX == null || sumXY == null || sumY == null || sumXSqrY == null || sumX2 == null)
                return null;
            //
            int dataLen = MathEx.Min(sumXSqr.Count, sumY.Count, sumXSqrY.Count, sumX.Count, sumXY.Count, sumX2.Count);

            // Output length is the shortest of the six lists, so a shorter sum list truncates the
            // result instead of indexing past its end.
            List<double> result = new List<double>(dataLen);

            for (int i = 0; i < dataLen; i++)
            {
                // A NaN in any checked sum gives NaN at that position, which keeps the output
                // aligned index for index with the sums.
                if (double.IsNaN(sumXSqr[i]) || double.IsNaN(sumX[i]) || double.IsNaN(sumXY[i]) || double.IsNaN(sumY[i]) || double.IsNaN(sumXSqrY[i]) ||
                    double.IsNaN(sumXSqrY[i]))
                    result.Add(double.NaN);
                else if (sumXSqr[i] != 0.0d)
                {
                    // For example, with sumXSqr 10, sumY 4, sumX 3, sumX2 5 and sumXY 2, y = 40 -
                    // 9 = 31 and x = 50 - 6 = 44, so the slope is 44 / 31 ≈ 1.42.
                    double y = sumXSqr[i] * sumY[i] - sumX[i] * sumX[i];
                    double x = sumXSqr[i] * sumX2[i] - sumX[i] * sumXY[i];

                    // A zero denominator gives NaN instead of an infinity.
                    if (y != 0.0d)
                        result.Add(x / y);
                    else
                        result.Add(double.NaN);
                }
                else
                    result.Add(double.NaN);
            }

            return result;
        }
    }

    /// <summary>
    /// Linear Regression Slope Indicator
    /// </summary>
    [DataContract]
    public class LinearRegressionSlopeParameters : StudyParameters
    {
        private int period = 14;
        private DataSeries price = DataSeries.FirstStudy;

        /// <summary>
        /// Input value to be used for calculating the indicator
        /// </summary>
        [DataMember]
        public int Period
        {
            get
            {
                return period;
            }

            set
            {
                // Zero or negative values are ignored and the previous period is kept, so the
                // period is always at least 1.
                if (value > 0)
                    period = value;
            }
        }

        /// <summary>
        /// Input value to be used for calculating the indicator
        /// </summary>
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
        /// Compute to string
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            // The text form and the value label both show only the period.
            return period.ToString();
        }

        /// <summary>
        /// Delay returns the period of slope.
        /// </summary>
        /// <value>The delay.</value>
        public override int Delay
        {
            // The number of leading bars the study reports as needed equals the period.
            get { return period; }
        }

        /// <summary>
        /// Gets the param value label.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string GetParamValueLabel()
        {
            return Period.ToString();
        }
    }
}
