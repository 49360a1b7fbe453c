/*
 * Computes the Klinger volume oscillator. Each bar with valid high, low, close and volume gets a
 * signed volume-force value. Its sign comes from whether high+low+close rose, and its size scales
 * volume by the daily range against a cumulative range that restarts when the direction flips.
 * MovingAverageOscillator then compares two averages of that series to form the main line, and a
 * third average of the result forms the signal line. A dashed zero line is drawn as a reference.
 */
namespace SelreVel.Studies
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Runtime.Serialization;
	using Core.API.Price;
	using Properties;
	using Windows.Media;

	[DataContract]
    public class KlingerVolumeOscillator : Study
    {
		public KlingerVolumeOscillator()
        {
            this.Parameters = new KlingerParameters();
            DefaultScale = AspenScale.AspenScaleDecimal2;
            this.Lines.AddRange(
                new StudyLine(Resources.Kvo, 1, ThemeColor.Line3, PlotType.Line),
				new StudyLine(Resources.Avg, 1, ThemeColor.Line7, PlotType.Line),
                new HorizontalLine(Resources.Zero, 0, ThemeColor.Line1, DashStyles.Dash));
        }

        [Browsable(false)]
		public StudyLine SignalLine { get { return this.Lines[1]; } }

		public override void Calculate(StudyCache cache)
        {
            IList<double> highs = cache.HighSeries;
            IList<double> lows = cache.LowSeries;
            IList<double> closes = cache.CloseSeries;
            IList<double> volumes = cache.VolumeSeries;
            // If any input series is missing, both computed lines are cleared.
            if (highs == null || lows == null || closes == null || volumes == null)
            {
                Line.DataArray = SignalLine.DataArray = null;
                return;
            }

            int length = Math.Min(highs.Count, lows.Count);
            length = Math.Min(length, closes.Count);
            length = Math.Min(length, volumes.Count);

            double high, low, close, volume;
			// The previous values start as NaN, so on the first valid bar the comparison fails,
			// movement is -1, and sumCM is NaN. The first force value is therefore NaN.
			double previousHigh = double.NaN, previousLow = double.NaN, previousClose = double.NaN;
			double vf, sumDM, sumCM, previousDM = double.NaN, previousCM = double.NaN;
			int movement = 0, trend = 0;
			List<double> vfList = new List<double>(length);

			KlingerParameters param = (KlingerParameters)this.Parameters;

			for (int i = 0; i < length; ++i)
			{
				high = highs[i];
				low = lows[i];
				close = closes[i];
				volume = volumes[i];
				// A bar with a NaN input gets NaN and leaves the carried state unchanged, so the
				// next valid bar compares against the last valid one.
				if (double.IsNaN(high) || double.IsNaN(low) || double.IsNaN(close) || double.IsNaN(volume))
				{
					vfList.Add(double.NaN);
				}
				else
				{
					if (high + low + close > previousHigh + previousLow + previousClose)
					{
						movement = 1;
					}
					else
					{
						movement = -1;
					}

					sumDM = high - low;
					// While direction holds, the range keeps accumulating; on a flip it restarts
					// from the previous bar's range plus the current one.
					if (movement == trend)
					{
						sumCM = previousCM + sumDM;
					}
					else
					{
						sumCM = previousDM + sumDM;
					}

					// For example, volume 1000, range 2, cumulative 8 and movement 1 give 1000 ×
					// |0.5 − 1| × 100 = 50000. When range is half the cumulative, the force is 0.
					vf = volume * Math.Abs(2 * (sumDM / sumCM) - 1) * movement * 100;
					vfList.Add(vf);

					trend = movement;
					previousCM = sumCM;
					previousDM = sumDM;
					previousHigh = high;
					previousLow = low;
					previousClose = close;
				}
			}

			// The same series is passed as both inputs, so the oscillator compares two averages of
			// one force series (periods 34 and 55 by default).
			IList<double> kvo = MovingAverageOscillator.Calculate(vfList, vfList, param.AverageType1, param.AverageType2, param.Period1, param.Period2, param.MaxDelay, param.GapFill);
			IList<double> signalLine = MovingAverage.CalculateMovingAverage(kvo, param.SignalAverageType, param.SignalPeriod, param.GapFill);

            Line.DataArray = kvo;
            this.SignalLine.DataArray = signalLine;
		}
	}

	[DataContract]
	public class KlingerParameters : StudyParameters
	{
		private MovingAverageType averageType1 = MovingAverageType.Exponential;
		private MovingAverageType averageType2 = MovingAverageType.Exponential;
		private MovingAverageType signalType = MovingAverageType.Exponential;
		private double period1 = 34;
		private double period2 = 55;
		private double signalPeriod = 13;

		[DataMember]
		public MovingAverageType AverageType1 { get { return this.averageType1; } set { this.averageType1 = value; } }

		[DataMember]
		public MovingAverageType AverageType2 { get { return this.averageType2; } set { this.averageType2 = value; } }

		[DataMember]
		public double Period1 { get { return this.period1; } set { this.period1 = value; } }

		[DataMember]
		public double Period2 { get { return this.period2; } set { this.period2 = value; } }

		[DataMember]
        public MovingAverageType SignalAverageType { get { return this.signalType; } set { this.signalType = value; } }

		[DataMember]
        public double SignalPeriod { get { return this.signalPeriod; } set { this.signalPeriod = value; } }

		/// <summary>
		/// MaxDelay is the main line's delay alone; Delay adds the signal average's delay on top.
		/// </summary>
		public int MaxDelay
		{
			get { return Math.Max(MovingAverage.CalculateDelay(this.averageType1, this.period1), MovingAverage.CalculateDelay(this.averageType2, this.period2)); }
		}

		public override int Delay
		{
			get
			{
				int delay = Math.Max(MovingAverage.CalculateDelay(this.averageType1, this.period1), MovingAverage.CalculateDelay(this.averageType2, this.period2));
				delay += MovingAverage.CalculateDelay(this.signalType, this.signalPeriod);
				return delay;
			}
		}

		public override string GetParamValueLabel()
		{
			// With the defaults this gives "34,55,13".
			return string.Format("{0},{1},{2}", Period1.ToString(), Period2.ToString(), SignalPeriod.ToString());
		}
	}
}
