/*
 * Plots the standard error of a linear regression over a rolling window of one price series. The
 * static Calculate gets six running sums per bar from LinearRegression.CalculateSumOfSquares. It
 * combines each bar's sums into one value, or NaN where a sum it needs is NaN.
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
	/// Summary description for StandardError.
	/// </summary>

	[DataContract]
	public class StandardError : Study
	{
		public StandardError()
		{
			Parameters = new StandardErrorParameters();
			DefaultScale = SelreVel.Core.API.Price.AspenScale.AspenScaleDecimal4;
			Lines.Add(new StudyLine(Studies.Properties.Resources.StdErr, 1, ThemeColor.Black, PlotType.Line));
		}

        public override void Calculate(StudyCache cache)
		{
			StandardErrorParameters param = (StandardErrorParameters)Parameters;
            Line.DataArray = Calculate(cache.GetDataSeries(this, param.Price), param.Period);
		}

        public static IList<double> Calculate(IList<double> input, int period)
        {
			if (input == null) 
			{
				return null;
			}
            // The output length follows the input, and every sum list is indexed by the same i.
            int count = input.Count;
            var output = new List<double>(count);
			
            List<double> summusXSquared = null;
            List<double> summus = null;
            List<double> summusSquared = null;
            List<double> summusY = null;
            List<double> summus_xy = null;
            List<double> summusYSquared = null;
            LinearRegression.CalculateSumOfSquares(input, period, ref summusSquared, ref summus, ref summusY, ref summusXSquared, ref summusYSquared, ref summus_xy);

			for (int i = 0; i < count; ++i)
			{
				double value;
                double sum;
                double prevalue;

				if (Double.IsNaN(summus_xy[i]) || Double.IsNaN(summus[i]) || Double.IsNaN(summusY[i]) || Double.IsNaN(summusXSquared[i]) || Double.IsNaN(summusYSquared[i]))
				{
					value = Double.NaN;
				}
				else
				{
					// prevalue is (period*summus_xy - summus*summusY)^2 over
					// (period*summusXSquared - summus^2). It is taken from period*summusYSquared -
					// summusY^2, and the rest over period*(period-2) is squared. Worked case:
					// period 3, summus 6, summusY 12, summusXSquared 14, summusYSquared 56,
					// summus_xy 28. Then prevalue is 144 / 6 = 24, sum is 168 - 144 - 24 = 0, and
					// the error is 0.
					prevalue = Math.Pow((period * summus_xy[i]) - (summus[i] * summusY[i]), 2) / ((period * summusXSquared[i]) - (Math.Pow(summus[i], 2)));
					sum = (period * summusYSquared[i]) - (Math.Pow(summusY[i], 2)) - prevalue;
					// period * (period - 2) is computed in integer arithmetic before 1.0 divides
					// by it.
					value = Math.Sqrt(((1.0 / (period * (period - 2))) * sum));
				}

				output.Add(value);
			}
            return output;
		}
	}



	[DataContract]
	public class StandardErrorParameters : StudyParameters
	{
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
		
		public override int Delay
		{
			// The delay is twice the period.
			get { return (2*period); }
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
