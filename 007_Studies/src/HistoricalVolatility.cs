/*
 * Computes volatility from a chosen input series in three steps. First, each valid value becomes a
 * change from the last valid value, as a percent or a natural log, optionally measured from a Base
 * level. Next, a standard deviation is taken over StdDevPeriod. Finally, each result is scaled by
 * the square root of TradingPeriods times Deviations times 100. The study also draws reference
 * lines at 30 and 3.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Utilities;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	public class HistoricalVolatility
		: Study
	{
		public HistoricalVolatility()
		{
			Parameters = new HistoricalVolatilityParameters();
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.AddRange(new StudyLine[]
			{
                new StudyLine(Resources.Hvol, 1, ThemeColor.ColorBrush16, PlotType.Line), 
                new HorizontalLine(Resources.UpperLimit, 30, ThemeColor.ColorBrush11, Windows.Media.DashStyles.Dash), 
                new HorizontalLine(Resources.LowerLimit, 3, ThemeColor.ColorBrush11, Windows.Media.DashStyles.Dash) 
			});
		}

		public override void Calculate(StudyCache cache)
		{
			var parms = (HistoricalVolatilityParameters) Parameters;
            Line.DataArray = Calculate(cache.GetDataSeries(this, parms.Price), parms);
		}
		
		public static IList<double> Calculate(IList<double> input, HistoricalVolatilityParameters parms)
		{
			if (input == null)
			{
				return null;
			}
			
			int n = input.Count;
			var tmpArray = new List<double>(n);
			
			var outArray = new List<double>(n);
			
			// The first valid value only seeds first_v and yields NaN; after that, first_v holds
			// the previous valid, transformed value.
			bool isFirstValue = false; 
			double first_v = 0.0;
			
			HistoricalVolatilityMethod method = parms.Method;
			double hvolbase = parms.Base;
			
			for (int i=0; i<n; i++)
			{
				double v = input[i];
				// NaN or zero inputs yield NaN and leave first_v untouched, so the next change
				// spans the gap.
				if (double.IsNaN(v) || v == 0)
				{
					tmpArray.Add(double.NaN);
					continue;
				}
				
				if (!isFirstValue)
				{
					first_v = v;
					
					// A non-zero Base replaces each value with Base - v before comparison.
					if (hvolbase != 0.0)
					{
						first_v = hvolbase - first_v;
					}
					
					// Only the log method takes absolute values, which keeps the log argument
					// positive; percent mode keeps signs.
					if (method != HistoricalVolatilityMethod.Percent)
					{
						first_v = Math.Abs(first_v);	
					}
					
					isFirstValue = true;
					
					tmpArray.Add(double.NaN);
					continue;
				}
				
				if (hvolbase != 0.0)
				{
					v = hvolbase - v;
				}
				
				if (method == HistoricalVolatilityMethod.Percent)
				{
					// Example: previous 50 and current 51 give 0.02 in percent mode, and ln(1.02),
					// about 0.0198, in log mode.
					tmpArray.Add((v - first_v) / first_v);
				}
				else
				{
					v = Math.Abs(v);
					tmpArray.Add(Math.Log(v / first_v));
				}
				
				first_v = v;
			}
			
			// Calculate Standard Deviation
			IList<double> sdArray = StandardDeviation.Calculate(tmpArray, parms.StdDevPeriod, 0, false);
			
			// Calculate Historical Volatility
			double tmp2 = Math.Sqrt(parms.TradingPeriods);
			// Example: Deviations 1 and TradingPeriods 253 give a factor of about 1590.6, so a
			// deviation of 0.01 plots as about 15.9.
			tmp2 *= parms.Deviations * 100;
			for (int i=0; i<sdArray.Count; i++)
			{
				double v = sdArray[i];
				if (double.IsNaN(v))
				{
					outArray.Add(double.NaN);
					continue;
				}
				
				outArray.Add(v * tmp2);
			}
			
			return outArray;
		}
	}
	
	[DataContract]
	public class HistoricalVolatilityParameters : StudyParameters
	{
		private DataSeries price = DataSeries.FirstStudy;
		private HistoricalVolatilityMethod method = HistoricalVolatilityMethod.NaturalLog;
		private double deviations = 1.0;
		private double hvolBase = 0.0;
		private int stdDevPeriod = 10;
		private double tradingPeriods = 253.0;
		
		public HistoricalVolatilityParameters()
		{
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
		
		[DataMember]
		public double Deviations 
		{ 
			get
			{
				return deviations;
			} 
			set
			{
				deviations = value;
			}
		}
		
		[DataMember]
		public double Base 
		{ 
			get 
			{ 
				return hvolBase;
			} 
			set 
			{ 
				hvolBase = value;
			}
		}
		
		[DataMember]
		public HistoricalVolatilityMethod Method 
		{ 
			get 
			{ 
				return method;
			} 
			set 
			{ 
				method = value;
			}
		}
		
		[DataMember]
		public int StdDevPeriod 
		{ 
			get 
			{
				return stdDevPeriod;
			} 
			set 
			{ 
				stdDevPeriod = value;
			}
		}
		
		[DataMember]
		public double TradingPeriods 
		{ 
			get 
			{ 
				return tradingPeriods;
			} 
			set 
			{ 
				tradingPeriods = value;
			}
		}

        public override int Delay
        {
            get
            {
                // One more than StdDevPeriod, matching the seeding value that Calculate turns into
                // NaN.
                return stdDevPeriod + 1;
            }
        }

        public override string GetParamValueLabel()
        {
            return StdDevPeriod.ToString();
        }
	}
}
