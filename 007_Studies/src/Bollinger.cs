/*
 * Builds Bollinger-style bands: a moving average of the chosen price, plus top and bottom bands
 * offset from it by multiples of a smoothed standard deviation. BollingerParameters holds the
 * periods, average types, deviation multipliers and shift. Its Delay takes the longer of the
 * average's warm-up and the deviation pipeline's warm-up. BollingerBands.Calculate feeds the
 * price, high and low series to the static overload that also produces a crossing signal line. The
 * simpler overload, without high, low and signal, serves BollingerBandWidth and BollingerPercentB.
 * Both overloads return the average series and hand the bands out through out parameters.
 */
using System;
using  SelreVel;
using SelreVel.Windows.Media;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Windows;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
	/// <summary>
	/// Class encapsulating parameters for a Bollinger study.
	/// </summary>
	[DataContract]
	public class BollingerParameters : StudyParameters
	{
		private DataSeries price = DataSeries.FirstStudy;
		private double averagePeriod = 20;
		private MovingAverageType averageType;
		/// <summary>
		/// This is the period of the average applied to the raw standard deviation. The default of
		/// 1 leaves that deviation effectively unsmoothed.
		/// </summary>
		private double stdDevPeriod = 1;
		private MovingAverageType stdDevType;
		private double topDeviation = 2;
		private double bottomDeviation = 2;
		private int shift;

		[DataMember]
		public DataSeries Price
		{
			get { return this.price; }
			set { this.price = value; }
		}

		[DataMember]
		public double AveragePeriod
		{
			get { return this.averagePeriod; }
			set { this.averagePeriod = value; }
		}

		[DataMember]
		public MovingAverageType AverageType
		{
			get { return this.averageType; }
			set { this.averageType = value; }
		}

		[DataMember]
		public double StdDevAveragePeriod
		{
			get { return this.stdDevPeriod; }
			set { this.stdDevPeriod = value; }
		}

		[DataMember]
		public MovingAverageType StdDevAverageType
		{
			get { return this.stdDevType; }
			set { this.stdDevType = value; }
		}

		[DataMember]
		public double TopDeviation
		{
			get { return this.topDeviation; }
			set { this.topDeviation = value; }
		}

		[DataMember]
		public double BottomDeviation
		{
			get { return this.bottomDeviation; }
			set { this.bottomDeviation = value; }
		}

		[DataMember]
		public int Shift
		{
			get { return this.shift; }
			set { this.shift = value; }
		}

		public override int Delay
		{
			get
			{
				// The deviation pipeline first needs a full simple window of AveragePeriod bars
				// for the standard deviation, then the smoothing average's own delay on top. For
				// example, with AveragePeriod 20 and a smoothing delay of 0, that side is 20.
				int averageDelay = MovingAverage.CalculateDelay(this.averageType, this.averagePeriod);
				int stdDevDelay = (int)MovingAverage.NormalizePeriod(MovingAverageType.Simple, this.averagePeriod) +
					MovingAverage.CalculateDelay(this.stdDevType, this.stdDevPeriod);
				// The larger warm-up wins, so every line has data from the same start.
				return averageDelay > stdDevDelay ? averageDelay : stdDevDelay;
			}
		}

		public override string GetParamValueLabel()
		{
			return this.AveragePeriod.ToString();
		}
	}

	/// <summary>
	/// Class representing a Bollinger Bands study.
	/// </summary>
	[DataContract]
	[Overlay(true)]
	[TypeCategory("Bands")]
	public class BollingerBands : Study
	{
		public BollingerBands()
		{
			this.Parameters = new BollingerParameters();
			Lines.AddRange(new StudyLine[]
			{
				new StudyLine(Studies.Properties.Resources.Avg, 1, ThemeColor.Typ1Color11, PlotType.Line),
				new StudyLine(Studies.Properties.Resources.Top, 1, ThemeColor.Typ1Color08, PlotType.Line),
				new StudyLine(Studies.Properties.Resources.Btm, 1, ThemeColor.Typ1Color12, PlotType.Line),
				new StudyLine(Studies.Properties.Resources.BBSignal, 1, ThemeColor.Typ1Color15, PlotType.NotDrawn),
			});
		}

		[Browsable(false)]
		public StudyLine AverageLine
		{
			get { return this.Lines[0]; }
		}

		[Browsable(false)]
		public StudyLine TopLine
		{
			get { return this.Lines[1]; }
		}

		[Browsable(false)]
		public StudyLine BottomLine
		{
			get { return this.Lines[2]; }
		}

		[Browsable(false)]
		public StudyLine SignalLine
		{
			get { return this.Lines[3]; }
		}

		public override void Calculate(StudyCache cache)
		{
			BollingerParameters parms = (BollingerParameters)this.Parameters;
			// Copies the parameter shift onto the study so the lines are offset when drawn.
			this.Shift = parms.Shift;
			List<double> topArray;
			List<double> bottomArray;
			List<double> signalArray;
			this.AverageLine.DataArray = Calculate(
				GetDataSeries(cache, parms.Price),
				GetDataSeries(cache, DataSeries.High),
				GetDataSeries(cache, DataSeries.Low),
				parms, out topArray, out bottomArray, out signalArray);
			this.TopLine.DataArray = topArray;
			this.BottomLine.DataArray = bottomArray;
			this.SignalLine.DataArray = signalArray;
		}

		public static System.Collections.Generic.IList<double> Calculate(
			System.Collections.Generic.IList<double> input,
			BollingerParameters parms,
            out System.Collections.Generic.List<double> topArray, out System.Collections.Generic.List<double> bottomArray)
		{
			double topDev = parms.TopDeviation;
			double bottomDev = parms.BottomDeviation;
			if (input == null || parms == null)
			{
				topArray = null;
				bottomArray = null;
				return null;
			}
			int minLen = input.Count;
			topArray = new System.Collections.Generic.List<double>(minLen);
			bottomArray = new System.Collections.Generic.List<double>(minLen);
            // Both the average and the smoothed deviation are passed parms.Delay, which is the
            // combined warm-up, so they line up index for index.
            System.Collections.Generic.IList<double> averageSeries = MovingAverage.CalculateMovingAverage(input, parms.AverageType, parms.AveragePeriod, parms.Delay, parms.GapFill);
            // The standard deviation is always taken over the average period, normalised as for a
            // simple average. StdDevAveragePeriod only controls the smoothing step that follows.
            System.Collections.Generic.IList<double> stdDevSeries = StandardDeviation.Calculate(input, (int)MovingAverage.NormalizePeriod(MovingAverageType.Simple, parms.AveragePeriod), 0, true);
            System.Collections.Generic.IList<double> stdDevOutputSeries = MovingAverage.CalculateMovingAverage(stdDevSeries, parms.StdDevAverageType, parms.StdDevAveragePeriod, parms.Delay, parms.GapFill);
			// Bands run only as far as the shorter of the two series. A NaN average gives NaN
			// bands, while a NaN deviation carries through the arithmetic.
			minLen = Math.Min(averageSeries.Count, stdDevOutputSeries.Count);
			for (int i = 0; i < minLen; i++)
			{
				double average = averageSeries[i];
				double stdDev = stdDevOutputSeries[i];
				double topValue, bottomValue;
				if (!Double.IsNaN(average))
				{
					// For example, an average of 100, a deviation of 2 and multipliers of 2 give a
					// top of 104 and a bottom of 96.
					topValue = average + (topDev * stdDev);
					bottomValue = average - (bottomDev * stdDev);
				}
				else
				{
					topValue = bottomValue = Double.NaN;
				}
				topArray.Add(topValue);
				bottomArray.Add(bottomValue);
			}
			// The intermediate deviation lists are emptied once the bands are built. Only the
			// average and the out lists leave the method.
			if (stdDevSeries != null)
			{
				stdDevSeries.Clear();
				stdDevSeries = null;
			}
			if (stdDevOutputSeries != null)
			{
				stdDevOutputSeries.Clear();
				stdDevOutputSeries = null;
			}
			return averageSeries;
		}

		public static System.Collections.Generic.IList<double> Calculate(
			System.Collections.Generic.IList<double> input, 
			System.Collections.Generic.IList<double> highArray,
			System.Collections.Generic.IList<double> lowArray,
			BollingerParameters parms,
            out System.Collections.Generic.List<double> topArray, out System.Collections.Generic.List<double> bottomArray,
			out System.Collections.Generic.List<double> signalArray)
		{
			double topDev = parms.TopDeviation;
			double bottomDev = parms.BottomDeviation;
			if (input == null || highArray == null || lowArray == null || parms == null)
			{
				topArray = null;
				bottomArray = null;
				signalArray = null;
				return null;
			}
			int minLen = input.Count;
			topArray = new System.Collections.Generic.List<double>(minLen);
			bottomArray = new System.Collections.Generic.List<double>(minLen);
			signalArray = new System.Collections.Generic.List<double>(minLen);
            System.Collections.Generic.IList<double> averageSeries = MovingAverage.CalculateMovingAverage(input, parms.AverageType, parms.AveragePeriod, parms.Delay, parms.GapFill);
            System.Collections.Generic.IList<double> stdDevSeries = StandardDeviation.Calculate(input, (int)MovingAverage.NormalizePeriod(MovingAverageType.Simple, parms.AveragePeriod), 0, true);
            System.Collections.Generic.IList<double> stdDevOutputSeries = MovingAverage.CalculateMovingAverage(stdDevSeries, parms.StdDevAverageType, parms.StdDevAveragePeriod, parms.Delay, parms.GapFill);
			// Length is also limited by the high and low series. The close values come from input,
			// which is the series chosen by Price.
			minLen = MathEx.Min(averageSeries.Count, stdDevOutputSeries.Count, highArray.Count, lowArray.Count);
			// Previous-bar values start as NaN, and any comparison with NaN is false, so no signal
			// can fire until a full previous bar is known.
			double prevAverage = Double.NaN, prevAboveTop, prevBelowBottom, prevHigh, prevClose, prevLow;
			prevAboveTop = prevBelowBottom = prevHigh = prevClose = prevLow = Double.NaN;
			double signalValue = 0;
			for (int i = 0; i < minLen; i++)
			{
				double average = averageSeries[i];
				double stdDev = stdDevOutputSeries[i];
				double close = input[i];
				double high = highArray[i];
				double low = lowArray[i];
				double topValue, bottomValue;
				if (!Double.IsNaN(average))
				{
					topValue = average + (topDev * stdDev);
					bottomValue = average - (bottomDev * stdDev);

					// The first bar with a valid average has no previous average and keeps signal
					// 0.
					if (!Double.IsNaN(prevAverage))
					{
						// Signals are checked in priority order, and only one is stored per bar.
						// Signal 4 means the low climbed back above the bottom band from at or
						// below it. Signal 3 means the close crossed down through the average, and
						// 2 means it crossed up. Signal 1 means the high broke above the top band
						// from at or below it; otherwise the signal is 0.
						if (prevLow <= prevBelowBottom && low > bottomValue)
						{
							signalValue = 4;
						}
						else if (prevClose >= prevAverage && close < average)
						{
							signalValue = 3;
						}
						else if (prevClose <= prevAverage && close > average)
						{
							signalValue = 2;
						}
						else if (prevHigh <= prevAboveTop && high > topValue)
						{
							signalValue = 1;
						}
						else
						{
							signalValue = 0;
						}
					}
				}
				else
				{
					// Bars without an average get signal 0 and NaN bands, which then become the
					// previous values for the next bar.
					signalValue = 0;
					topValue = bottomValue = Double.NaN;
				}
				topArray.Add(topValue);
				bottomArray.Add(bottomValue);
				signalArray.Add(signalValue);
				prevBelowBottom = bottomValue;
				prevAboveTop = topValue;
				prevAverage = average;
				prevClose = close;
				prevHigh = high;
				prevLow = low;
			}
			if (stdDevSeries != null)
			{
				stdDevSeries.Clear();
				stdDevSeries = null;
			}
			if (stdDevOutputSeries != null)
			{
				stdDevOutputSeries.Clear();
				stdDevOutputSeries = null;
			}
			return averageSeries;
		}
	}
}
