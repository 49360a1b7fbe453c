/*
 * Computes a stochastic oscillator and plots it with guide lines at 80 and 20. %K places each
 * close within the high-low range for its bar, scaled to 0 to 100, and is optionally smoothed. %D
 * is a moving average of that %K.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.ServiceModel;
using SelreVel.Windows.Media;
using System.Runtime.Serialization;


namespace SelreVel.Studies
{
	/// <summary>
	/// Summary description for ModifiedStochastic.
	/// </summary>
	[DataContract,StudyName("ModifiedStochastic")]
	public class ModifiedStochastic : Study
	{
		public ModifiedStochastic()
		{
			Parameters = new StochasticParameters(14, 3, 3);
			DefaultScale = SelreVel.Core.API.Price.AspenScale.AspenScaleDecimal2;

			Lines.AddRange(new StudyLine[]
			{
				new StudyLine(Studies.Properties.Resources.PercK, 1, ThemeColor.Dark_Orange, PlotType.Line),
				new StudyLine(Studies.Properties.Resources.PercD, 1, ThemeColor.Black, PlotType.Line),
				new HorizontalLine(Studies.Properties.Resources.UpperLimit, 80.0, ThemeColor.Dark_Green, Windows.Media.DashStyles.Dash),
				new HorizontalLine(Studies.Properties.Resources.LowerLimit, 20.0, ThemeColor.Dark_Green, Windows.Media.DashStyles.Dash)
			});
		}

		[Browsable(false)]
		public StudyLine DLine 
		{
			// Lines[1] and Lines[0] follow the order in which the constructor adds %K and %D.
			get { return (StudyLine)Lines[1]; }
        }

		[Browsable(false)]
		public StudyLine KLine 
		{
			get { return (StudyLine)Lines[0]; }
        }

 
        public override void Calculate(StudyCache cache)
		{
            Calculate(cache.HighSeries, cache.LowSeries, cache.CloseSeries);
        }

        public void Calculate(IList<double> highInput, IList<double> lowInput, IList<double> closeInput)
        {
            StochasticParameters param = (StochasticParameters)Parameters;
            
            IList<double> percentK = CalculateStochastic(highInput, lowInput, closeInput, param.KPeriod);
            // Smoothing applies only when the K average period is above 1. %D is then built from
            // the smoothed line, not the raw one.
            if (param.KAveragePeriod > 1)
            {
                percentK = MovingAverage.CalculateMovingAverage(percentK, param.KAverageType, param.KAveragePeriod, param.GapFill);
            }
            KLine.DataArray = percentK;

            DLine.DataArray = MovingAverage.CalculateMovingAverage(percentK, param.DAverageType, param.DAveragePeriod, param.GapFill);
        }


		public static IList<double> CalculateStochastic(IList<double> highs, IList<double> lows, IList<double> closes, int period)
		{
			if (highs == null || lows == null || closes == null)
			{
				return null;
			}

			// The shortest of the three series bounds the loop.
			int count = MathEx.Min(highs.Count, lows.Count, closes.Count);
            var K = new List<double>(count);

			for (int i = 0; i < count; ++i)
			{
				double high = highs[i];
                double low = lows[i];
                double close = closes[i];
                double perK;

				if (Double.IsNaN(high) == false && Double.IsNaN(low) == false && Double.IsNaN(close) == false)
                {
                    // MathEx.FindMax and FindMin take the bar index and period and give the range
                    // extremes used for this bar.
                    double maximumHigh = MathEx.FindMax(highs, i, period);
					double minimumLow = MathEx.FindMin(lows, i, period);
					double divisor = maximumHigh - minimumLow;
					// A flat range would divide by zero, so %K is set to the midpoint, 50.
					// Otherwise, with a highest high of 110, a lowest low of 100 and a close of
					// 104, %K is 40.
					if (divisor != 0.0)
					{
						perK = (((close - minimumLow) / divisor) * 100.0);
					}
					else
					{
						perK = 50.0;
					}
				}
				else
				{
					// A NaN in any input on a bar gives NaN for that bar, keeping one entry per
					// bar.
					perK = Double.NaN;
				}
                K.Add(perK);
			}
			return K;
		}
	}
}
