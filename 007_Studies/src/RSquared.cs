/*
 * Computes a rolling r squared for one price series over a fixed period and plots it with dashed
 * guide lines at 0.7 and 0.3. The instance Calculate picks the series named by the parameters and
 * passes it to the static Calculate. The static Calculate gets six running sums per bar from
 * LinearRegression.CalculateSumOfSquares and turns each bar's sums into one value. Bars whose sums
 * are missing or degenerate come out as NaN, so the output keeps one slot per bar.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ServiceModel;
using SelreVel.Windows.Media;
using System.Runtime.Serialization;


namespace SelreVel.Studies
{
	/// <summary>
	/// Summary description for RSquared.
	/// </summary>
	[DataContract]
	public class RSquared : Study
	{
		/// <summary>
		/// The value line is added first in Lines, ahead of the two guide lines.
		/// </summary>
		public RSquared()
		{
			Parameters = new RSquaredParameters();
			
			DefaultScale = SelreVel.Core.API.Price.AspenScale.AspenScaleDecimal4;
			Lines.AddRange(new StudyLine[]
			{
				new StudyLine(Studies.Properties.Resources.RSquared, 1, ThemeColor.Black, PlotType.Line),
				new HorizontalLine(Studies.Properties.Resources.UpperLimit, 0.7, ThemeColor.Dark_Green, SelreVel.Windows.Media.DashStyles.Dash),
                new HorizontalLine(Studies.Properties.Resources.LowerLimit, 0.3, ThemeColor.Dark_Green, SelreVel.Windows.Media.DashStyles.Dash)
			});
		}

        public override void Calculate(StudyCache cache)
		{
			RSquaredParameters param = (RSquaredParameters)Parameters;
            Line.DataArray = Calculate(cache.GetDataSeries(this, param.Price), param.Period);
		}

        public static List<double> Calculate(IList<double> input, int period)
        {
			if (input == null)
			{
				return null;
			}
            List<double> summusXSquared = null;
            List<double> summus = null;
            List<double> summusSquared = null;
            List<double> summusY = null;
            List<double> summus_xy = null;
            List<double> summusYSquared = null;
            // The six lists are filled by reference. If any of them is left null, the whole result
            // is null.
            LinearRegression.CalculateSumOfSquares(input, period, ref summusSquared, ref summus, ref summusY, ref summusXSquared, ref summusYSquared, ref summus_xy);
			if (summusY == null || summusSquared == null || summusXSquared == null || summus == null || summus_xy == null || summusYSquared == null)
			{
				return null;
			}

            // Taking the shortest list keeps every index in the loop valid for all six sums.
            int count = MathEx.Min(summusSquared.Count, summusXSquared.Count, summusYSquared.Count, summus.Count, summusY.Count, summus_xy.Count);
            var list = new List<double>(count);
			for (int i = 0; i < count; ++i)
			{
                double value;
                double numerator;
                double denominator;
				// A NaN in any sum makes the bar NaN. A zero summusSquared also gives NaN, through
				// the final else.
				if (Double.IsNaN(summusSquared[i]) || Double.IsNaN(summus[i]) || double.IsNaN(summusY[i]) || double.IsNaN(summusXSquared[i]) || double.IsNaN(summusYSquared[i]) || double.IsNaN(summus_xy[i]))
				{
					value = Double.NaN;
				}
				else if (summusSquared[i] != 0.0)
				{
					// With summus 6, summusY 12, summusXSquared 14, summusYSquared 56, summus_xy
					// 28 and period 3, the numerator is (28 - 24)^2 = 16. The denominator is (14 -
					// 12) * (56 - 48) = 16, which gives 1.
					numerator = Math.Pow(summus_xy[i] - (summus[i] * summusY[i] / period), 2);
					denominator = (summusXSquared[i] - Math.Pow(summus[i], 2) / period) * (summusYSquared[i] - Math.Pow(summusY[i], 2) / period);
					// A zero numerator gives NaN rather than 0. A window with no linear relation
					// therefore shows a gap, not a zero.
					if (numerator != 0.0 && denominator != 0.0)
					{
						value = numerator / denominator;
					}
					else
					{
						value = Double.NaN;
					}
				}
				else
				{
					value = Double.NaN;
				}
				list.Add(value);
			}
			return list;
		}
	}



    [DataContract]
    public class RSquaredParameters : StudyParameters
    {
        /// <summary>
        /// The setter ignores non-positive values, so the period stays at least 1.
        /// </summary>
        private int period = 14;
        private DataSeries price = DataSeries.FirstStudy;

        [DataMember]
        public int Period
        {
            get { return period; }
            set
            {
                if (value > 0)
                {
                    period = value;
                }
            }
        }

        [DataMember]
        public DataSeries Price
        {
            get { return price; }
            set { price = value; }
        }

        /// <summary>
        /// The delay reported for this study equals the period.
        /// </summary>
        public override int Delay
        {
            get { return period; }
        }

        public override string ToString()
        {
            return period.ToString();
        }

        public override string GetParamValueLabel()
        {
            return this.Period.ToString();
        }
    }
}
