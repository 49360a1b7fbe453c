#if __UNIFIED__
#else
#endif
using SelreVel.Core.API.Config;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Studies;
using SelreVel.Studies.Properties;
using SelreVel.TrendLines;
using SelreVel.Windows.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	[DataContract]
	[Overlay(true)]
	public class AutoFibonacciRetracement : Study
	{
		const int BAR_60MIN = 488, BAR_120MIN = 244, BAR_DAY = 61, BAR_WEEK = 13, BAR_MONTH = 3;

		public AutoFibonacciRetracement ()
		{
			this.DefaultScale = SelreVel.Core.API.Price.AspenScale.AspenScaleDecimal2;
			Parameters = new AutoFibonacciRetracementParameters();
			Lines.AddRange(new StudyLine[] {
				new StudyLine( Resources.Fib0, 1.0, ThemeColor.Grey, PlotType.Line),
				new StudyLine( Resources.Fib1, 1.0, ThemeColor.Blue, PlotType.Line),
				new StudyLine( Resources.Fib2, 1.0, ThemeColor.Green, PlotType.Line),
				new StudyLine( Resources.Fib3, 1.0, ThemeColor.DarkYellow, PlotType.Line),
				new StudyLine( Resources.Fib4, 1.0, ThemeColor.ChartOrange, PlotType.Line)
			});
		}

		[Browsable(false)]
		public StudyLine Fib0
		{
			get { return Lines[0]; }
		}

		[Browsable(false)]
		public StudyLine Fib1
		{
			get { return Lines[1]; }
		}

		[Browsable(false)]
		public StudyLine Fib2
		{
			get { return Lines[2]; }
		}

		[Browsable(false)]
		public StudyLine Fib3
		{
			get { return Lines[3]; }
		}

		[Browsable(false)]
		public StudyLine Fib4
		{
			get { return Lines[4]; }
		}


		public override void Calculate(StudyCache cache)
		{
			try 
			{
				AutoFibonacciRetracementParameters param = (AutoFibonacciRetracementParameters)Parameters;
				IList<double> highSeries = cache.HighSeries;
				IList<double> lowSeries = cache.LowSeries;
				IList<DateTime> timeSeries = cache.TimeSeries;

				if( !(timeSeries != null && highSeries != null && lowSeries != null
				   && timeSeries.Count != 0 && highSeries.Count != 0 && lowSeries.Count != 0) )
				{
					Fib0.DataArray = Fib1.DataArray = Fib2.DataArray = Fib3.DataArray = Fib4.DataArray = null;
					return;
				}

				int dataSize = highSeries.Count;

				Fib0.DataArray = Enumerable.Repeat(double.NaN, dataSize).ToList();
				Fib1.DataArray = Enumerable.Repeat(double.NaN, dataSize).ToList();
				Fib2.DataArray = Enumerable.Repeat(double.NaN, dataSize).ToList();
				Fib3.DataArray = Enumerable.Repeat(double.NaN, dataSize).ToList();
				Fib4.DataArray = Enumerable.Repeat(double.NaN, dataSize).ToList();
				Int32 startIdx = GetStartIdx(highSeries, timeSeries, param.Months);
				if( startIdx < 0)
				{
					return;
				}

				int highPointidx = startIdx;
				int lowPointIdx = startIdx;

				for(int idx = startIdx + 1; idx < dataSize; idx++)
				{
					if(double.IsNaN(highSeries[highPointidx]))
					{
						highPointidx = idx;
					}
					else if(highSeries[idx] > highSeries[highPointidx])
					{
						highPointidx = idx;
					}

					if(double.IsNaN(lowSeries[lowPointIdx]))
					{
						lowPointIdx = idx;
					}
					else if(lowSeries[idx] < lowSeries[lowPointIdx])
					{
						lowPointIdx = idx;
					}
				}

				double fibMinVal = double.NaN, fibMaxVal = double.NaN;

				if(lowPointIdx < highPointidx)
				{
					fibMinVal = highSeries[highPointidx];
					fibMaxVal = lowSeries[lowPointIdx];
				}
				else
				{
					fibMinVal = lowSeries[lowPointIdx];
					fibMaxVal = highSeries[highPointidx];
				}
				double fibDiff = fibMaxVal - fibMinVal;

				double fib0 = fibMinVal + fibDiff * param.Level0;
				double fib1 = fibMinVal + fibDiff * param.Level1;
				double fib2 = fibMinVal + fibDiff * param.Level2;
				double fib3 = fibMinVal + fibDiff * param.Level3;
				double fib4 = fibMinVal + fibDiff * param.Level4;

				for(int idx = startIdx; idx < dataSize; idx++)
				{
					Fib0.DataArray[idx] = fib0;
					Fib1.DataArray[idx] = fib1;
					Fib2.DataArray[idx] = fib2;
					Fib3.DataArray[idx] = fib3;
					Fib4.DataArray[idx] = fib4;
				}
			} 
			catch(Exception e)
			{
				Console.WriteLine("[FIB] Calculare error:{0}", e.Message);
			}
		}

		Int32 GetStartIdx(IList<double> highSeries, IList<DateTime> timeSeries, int month)
		{
			Int32 startIdx = highSeries.Count - 1, item = -1;

			for(; startIdx > -1 && double.IsNaN(highSeries[startIdx]); startIdx--);

			if( startIdx >= 0 )
			{
				DateTime date2 = timeSeries[startIdx];
				DateTime date0 = date2.AddMonths(-month);
				for(int i = startIdx - 1; i > -1 && timeSeries[i] >= date0; i-- )
				{
					item = i;
				}
			}

			return item;
		}

		Int32 GetStartIdx(IList<double> dataSeries, int expectBars)
		{
			Int32 idx = 0, startIdx = dataSeries.Count - 1;

			for(; idx < expectBars && startIdx > 0; startIdx--)
			{
				if( !(double.IsNaN(dataSeries[startIdx])))
				{
					idx++;
				}
			}

			return startIdx;
		}

		Boolean ChheckNumberofBarbacks(StudyCache cache)
		{
			Boolean   isAvaiable = true;
			BarWidthVal.BarWidthType barWidthTyp = cache.BarWidth.WidthType;
			Int32		barWidth = cache.BarWidth.BarWidth;
			Int32		numofBar = cache.HighSeries.Count;

			switch(barWidthTyp)
			{
			case BarWidthVal.BarWidthType.MINUTE:
				if(barWidth <= 60 && numofBar < BAR_60MIN)
				{
					isAvaiable = false;
				} 
				else if(barWidth <= 120 && numofBar < BAR_120MIN )
				{
					isAvaiable = false;
				}
				break;
			case BarWidthVal.BarWidthType.DAILY:
				if( numofBar < BAR_DAY )
				{
					isAvaiable = false;
				}
				break;
			case BarWidthVal.BarWidthType.WEEKLY:
				if( numofBar < BAR_WEEK )
				{
					isAvaiable = false;
				}
				break;
			case BarWidthVal.BarWidthType.MONTHLY:
				if( numofBar < BAR_MONTH )
				{
					isAvaiable = false;
				}
				break;
			}

			return isAvaiable;
		}
	}

	public class AutoFibonacciRetracementParameters : StudyParameters
	{
		Int32 bars, months;
		Double level0, level1, level2, level3, level4;

		public AutoFibonacciRetracementParameters ()
		{
			bars = 61;
			months = 3;
			this.level0 = 0.236;
			this.level1 = 0.382;
			this.level2 = 0.5;
			this.level3 = 0.618;
			this.level4 = 0.786;
		}

		[DataMember]
		public int Months {
			get { return months; }
			set { months = value; }
		}

		[Browsable(false)]
		public int Bars {
			get { return bars; }
			set { bars = value; }
		}

		[Browsable(false)]
		public double Level0
		{
			get { return level0; }
		}

		[Browsable(false)]
		public double Level1
		{
			get { return level1; }
		}

		[Browsable(false)]
		public double Level2
		{
			get { return level2; }
		}

		[Browsable(false)]
		public double Level3
		{
			get { return level3; }
		}

		[Browsable(false)]
		public double Level4
		{
			get { return level4; }
		}


		public override string GetParamValueLabel ()
		{
			return "";
		}
	}
}
