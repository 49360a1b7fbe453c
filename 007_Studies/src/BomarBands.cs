/*
 * Draws an average with top and bottom bands whose distance comes from the recent spread of the
 * price's relative deviation from a second moving average. Calculate first builds the main average
 * and the volatility average, then turns each bar into (price - volatility) / volatility. For each
 * bar it gathers the last Depth valid deviations, sorts them, and takes values near both ends as
 * set by Percent. It then scales the average by those values and by Multiplier. Delay covers only
 * the main average.
 */
using SelreVel;
using SelreVel.Core.API.Price;
using SelreVel.Windows;
using SelreVel.Windows.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{

	/// <summary>
	/// Class encapsulating parameters for a Bomar Bands study.
	/// </summary>
	[DataContract]
	public class BomarParameters : StudyParameters
	{
		private MovingAverageType movingAverageType = MovingAverageType.Simple;
		private double averagePeriod = 20;
		private MovingAverageType volatilityType = MovingAverageType.Simple;
		private double volatilityPeriod = 20;
		private int depth = 15;
		private double percent = 92;
		private double multiplier = 1;
		private DataSeries price = DataSeries.FirstStudy;

		[DataMember]
		public MovingAverageType AverageType
		{
			get { return this.movingAverageType; }
			set { this.movingAverageType = value; }
		}

		[DataMember]
		public double AveragePeriod
		{
			get { return this.averagePeriod; }
			set { this.averagePeriod = value; }
		}

		[DataMember]
		public MovingAverageType VolatilityType
		{
			get { return this.volatilityType; }
			set { this.volatilityType = value; }
		}

		[DataMember]
		public double VolatilityPeriod
		{
			get { return this.volatilityPeriod; }
			set { this.volatilityPeriod = value; }
		}

		[DataMember]
		public double Multiplier
		{
			get { return this.multiplier; }
			set { this.multiplier = value; }
		}

		[DataMember]
		public int Depth
		{
			get { return this.depth; }
			set { this.depth = value; }
		}

		[DataMember]
		public double Percent
		{
			get { return this.percent; }
			set { this.percent = value; }
		}

		[DataMember]
		public DataSeries Price
		{
			get { return this.price; }
			set { this.price = value; }
		}

		public override int Delay
		{
			get { return MovingAverage.CalculateDelay(this.movingAverageType, this.averagePeriod); }
		}

		public override string GetParamValueLabel()
		{
			return String.Format("{0},{1},{2}", this.averagePeriod.ToString(),
				this.volatilityPeriod.ToString(), this.percent.ToString());
		}
	}

	/// <summary>
	/// Class representing a Bomar Bands study.
	/// </summary>
	[DataContract]
	[Overlay(true)]
	public class BomarBands : Study
	{
		public BomarBands()
		{
			this.Parameters = new BomarParameters();
			Lines.AddRange(new StudyLine[]
			{
				new StudyLine(Resources.Avg, 1, ThemeColor.Typ1Color11, PlotType.Line),
				new StudyLine(Resources.Top, 1, ThemeColor.Typ1Color11, PlotType.Line),
				new StudyLine(Resources.Btm, 1, ThemeColor.Typ1Color11, PlotType.Line),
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

		public override void Calculate(StudyCache cache)
		{
			BomarParameters parms = (BomarParameters)this.Parameters;

			IList<double> input = cache.GetDataSeries(this, parms.Price);

			// With no price series, all three lines are cleared together.
			if (input == null)
			{
				this.AverageLine.DataArray = this.TopLine.DataArray = this.BottomLine.DataArray = null;
				return;
			}
			IList<double> output = MovingAverage.CalculateMovingAverage(input, parms.AverageType,
				parms.AveragePeriod, parms.Delay, parms.GapFill);

			// The volatility average is passed a delay of 0, unlike the main average.
			IList<double> volOutput = MovingAverage.CalculateMovingAverage(input, parms.VolatilityType,
				parms.VolatilityPeriod, 0, parms.GapFill);

			this.AverageLine.DataArray = output;
			int minLen = MathEx.Min(input.Count, output.Count, volOutput.Count);
			List<double> timArray = new List<double>(minLen);
			List<double> tibArray = new List<double>(minLen);
			double[] tiArray = new double[minLen];
			int dept = parms.Depth;
			double mult = parms.Multiplier;
			double per = parms.Percent;
			for (int i = 0; i < minLen; i++)
			{
				double x = input[i];
				double volatility = volOutput[i];
				if (!Double.IsNaN(x) && !Double.IsNaN(volatility))
				{
					// For example, a price of 105 against a volatility average of 100 gives 0.05.
					tiArray[i] = (x - volatility) / volatility;
				}
				else
				{
					tiArray[i] = Double.NaN;
				}
			}

			// One buffer of Depth slots is reused for every bar. Each full pass overwrites every
			// slot before the sort.
			double[] depthArray = new double[dept];
			for (int i = 0; i < minLen; i++)
			{
				int slotsLeft = dept - 1;
				// Walks backwards from the current bar, skipping NaN deviations. It fills the
				// buffer from its last slot down until Depth values are found or the start of the
				// series is reached.
				for (int j = i; slotsLeft >= 0 && j >= 0; j--)
				{
					if (!Double.IsNaN(tiArray[j]))
					{
						depthArray[slotsLeft--] = tiArray[j];
					}
				}
				double topValue;
				double botValue;
				// Fewer than Depth valid deviations so far means there are no bands yet.
				if (slotsLeft >= 0)
				{
					topValue = Double.NaN;
					botValue = Double.NaN;
				}
				else
				{
					Array.Sort(depthArray);
					// This is the number of values cut from each end of the sorted buffer, rounded
					// to nearest. With Percent 92 and Depth 15, (8 / 2) * 15 / 100 + 0.5 = 1.1
					// gives 1, so high is the slot at 13 and low the slot at 1.
					int permil = (int)((100.0 - per) / 2 * dept / 100 + 0.5);
					double high = depthArray[dept - permil - 1];
					double low = depthArray[permil];
					double avg = output[i];
					// Clamping keeps the top band at or above the average and the bottom band at
					// or below it.
					if (high < 0) high = 0;
					if (low > 0) low = 0;
					if (!Double.IsNaN(avg))
					{
						// For example, an average of 100, a high of 0.05 and a multiplier of 1
						// give a top of 105. A low of -0.03 would give a bottom of 97.
						topValue = avg + avg * high * mult;
						botValue = avg + avg * low * mult;
					}
					else
					{
						topValue = Double.NaN;
						botValue = Double.NaN;
					}
				}
				// tibArray collects the top values and timArray the bottom values, as assigned
				// below.
				tibArray.Add(topValue);
				timArray.Add(botValue);
			}
			this.TopLine.DataArray = tibArray;
			this.BottomLine.DataArray = timArray;
		}
	}
}
