/*
 * Plots, for each bar, the intercept of a least-squares line fitted to the last Period valid
 * values of the chosen series. The instance Calculate passes the series and period to the static
 * Calculate. That method gets windowed counts and sums from LinearRegression.CalculateSumOfSquares
 * and turns each index's sums into an intercept. X positions come from that helper, so which end
 * of the window the intercept refers to follows LinearRegression.xSeriesDirectionPastToFuture.
 */
#region using
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
#endregion
namespace SelreVel.Studies
{
    /// <summary>
    /// Linear Regression Intercept
    /// </summary>
    [DataContract]
    [Overlay(true)]
    public class LinearRegressionIntercept : Study
    {
        #region Constructors
        /// <summary>
        /// default constructor
        /// </summary>
        public LinearRegressionIntercept()
            : base()
        {
            // Calculate casts Parameters to this type, so a replacement must be a
            // LinearRegressionInterceptParameters.
            this.Parameters = new LinearRegressionInterceptParameters();
            this.DefaultScale = AspenScale.AspenScaleDecimal2;
            this.Lines.Add(new StudyLine(Resources.LIntercept, 1, ThemeColor.Study1, PlotType.Line));
        }
        #endregion

        #region Methods
        /// <summary>
        /// calculates the values of the study
        /// </summary>
        /// <param name="cache">study data cache</param>
        public override void Calculate(StudyCache cache)
        {
            var parameters = (LinearRegressionInterceptParameters)this.Parameters;

            // The single line takes the whole static result, which is null when the series is
            // null.
            this.Line.DataArray = LinearRegressionIntercept.Calculate(cache.GetDataSeries(this, parameters.Price), parameters.Period);
        }
        /// <summary>
        /// Calculate the study 
        /// </summary>
        /// <param name="input"></param>
        /// <param name="period"></param>
        /// <returns></returns>
        public static List<double> Calculate(IList<double> input, int period)
        {
            // Null input or any null sum list gives null. Otherwise every index maps to one output
            // value, NaN where CalculateSumOfSquares gave NaN, that is, before index period and at
            // NaN inputs.
            if (input == null) return null;

            int numObs;
            double partialresult, tempSum, denominator, numerator;
            double intermediate = 0;
            List<double> sumValids = null, sumXsquares = null, sumYsquares = null, sumXs = null, sumYs = null, sumXYs = null, intercepts = null;

            // calculate sums of squares
            LinearRegression.CalculateSumOfSquares(input, period, ref sumValids, ref sumXs, ref sumYs, ref sumXsquares, ref sumYsquares, ref sumXYs);
            if (sumValids == null || sumXs == null || sumYs == null || sumXsquares == null || sumYsquares == null || sumXYs == null) return null;

            // All six lists come from the same loop and have the input's length, so this minimum
            // is that length.
            numObs = Math.Min(sumValids.Count, sumXsquares.Count);
            numObs = Math.Min(numObs, sumYsquares.Count);
            numObs = Math.Min(numObs, sumXs.Count);
            numObs = Math.Min(numObs, sumYs.Count);
            numObs = Math.Min(numObs, sumXYs.Count);

            // allocate the dynamic memory for result array
            intercepts = new List<double>(numObs);
            // this array will hold values
            for (int j = 0; j < numObs; j++)
            {
                // when current period's value has the NaN, result is NaN
                if (double.IsNaN(sumValids[j]) || double.IsNaN(sumXs[j]) || double.IsNaN(sumYs[j]) || double.IsNaN(sumXsquares[j]) || double.IsNaN(sumYsquares[j]) || double.IsNaN(sumXs[j]))
                {
                    tempSum = double.NaN;
                    partialresult = double.NaN;
                }
                // otherwise calculate
                else if (sumValids[j] != 0)
                {
                    // Slope b = (n·ΣXY − ΣX·ΣY)/(n·ΣX² − (ΣX)²) and the intercept is (ΣY −
                    // b·ΣX)/n, the fitted value at X = 0. Example: n 3, ΣX 6, ΣY 19, ΣX² 14 and
                    // ΣXY 41 give denominator 6, numerator 9, b = 1.5 and intercept (19 − 9)/3 ≈
                    // 3.33. A zero denominator, as with a single point, makes b NaN and so the
                    // intercept NaN.
                    denominator = sumValids[j] * sumXsquares[j] - sumXs[j] * sumXs[j];
                    numerator = sumValids[j] * sumXYs[j] - sumXs[j] * sumYs[j];

                    if (denominator != 0)
                        intermediate = numerator / denominator;
                    else
                        intermediate = double.NaN;

                    if (intermediate != double.NaN)
                        partialresult = (sumYs[j] - intermediate * sumXs[j]) / sumValids[j];
                    else
                        partialresult = double.NaN;
                }
                else
                    partialresult = double.NaN;

                intercepts.Add(partialresult);
            }
            return intercepts;
        }

        #endregion

    }//class
}//ns
