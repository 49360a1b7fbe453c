/*
 * Plots a rolling standard deviation of one price series. The static Calculate keeps a running sum
 * and sum of squares over the last period valid inputs, skipping NaNs. It forces the first delay
 * outputs to NaN. The instance Calculate passes the period as that delay and asks for the sample
 * form, not RMS.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ServiceModel;
using SelreVel.Windows.Media;
using SelreVel.Utilities;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Summary description for StandardDeviation.
	/// </summary>
	[DataContract,Overlay(true)]
	public class StandardDeviation : Study
	{
		public StandardDeviation()
		{
			Parameters = new StandardDeviationParameters();
			Lines.Add(new StudyLine(Studies.Properties.Resources.StdDev, 1, ThemeColor.Black, PlotType.Line));
        }

        public override void Calculate(StudyCache cache)
		{
			StandardDeviationParameters param = (StandardDeviationParameters)Parameters;
            Line.DataArray = Calculate(cache.GetDataSeries(this, param.Price), param.Period, param.Delay, false);
		}


		public static IList<double> Calculate(IList<double> input, int period, int delay, bool doRMS)
		{
			if (input == null) 
			{
				return null;
			}

            int count = input.Count;
            var output = new List<double>(count);
            double sum = 0;
            double sum_x2 = 0;
            int oldest = 0;
            int valid = 0;

			// A negative period is taken by its absolute value, and zero becomes 1.
			period = Math.Abs(period);
			if (period < 1)
			{
				period = 1;
			}

			double pd = (double)period;
            double divisor;

			// RMS divides by n squared. Otherwise n(n-1) turns n*sum_x2 - sum^2 into the sample
			// variance.
			if (doRMS)
			{
				divisor = pd * pd;
			}
			else
			{
                divisor = pd * (pd - 1.0);
			}

            
			for (int i = 0; i < count; ++i)
			{
				double x = input[i];
                double result;
				if (Double.IsNaN(x) == false && divisor >= 0.0)
				{
					sum += x;
					sum_x2 += x * x;
					// Worked case, once period valid values are summed: with period 3 and inputs
					// 1, 2, 3, sum is 6 and sum_x2 is 14. So (3*14 - 36) / 6 = 1, and the
					// deviation is 1.
					if (++valid >= period)
					{
						result = ((pd * sum_x2) - (sum * sum)) / divisor;
						// Rounding can leave a tiny negative variance when values are nearly
						// equal. Flipping its sign keeps Sqrt from returning NaN.
						if (result < 0)
						{
							result = -result;
						}
						result = Math.Sqrt(result);
						// The oldest valid input is removed so the window holds period values
						// again. NaNs are stepped over because they were never added.
						do
						{
							x = input[oldest++];
						} while (Double.IsNaN(x));
						sum -= x;
						sum_x2 -= x * x;
					}
					else
					{
						result = Double.NaN;
					}
				}
				else
				{
					result = Double.NaN;
				}

				// The first delay outputs are NaN whatever was computed. With delay equal to
				// period, the value at index period - 1 is replaced too.
				if (delay > 0)
				{
					output.Add(Double.NaN);
					--delay;
				}
				else
				{
					output.Add(result);
                }
            }
			return output;
		}
	}


	[DataContract]
	public class StandardDeviationParameters : StudyParameters
	{
		private int period = 5;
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
            return "";
        }
	}
}
