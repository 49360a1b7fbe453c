/*
 * Builds a Kagi price study from the cache's close series, or reuses the cache's high, low and
 * direction series when the cache's bar width is already Kagi. Each close is converted to an
 * integer feed price with the instrument's scale. The closes are then folded into reversal bars by
 * AddOrUpdatePlainBar, with the reversal threshold taken from the box size that
 * RenkoStudy.CalculateBoxSize derives from the parameters. RenkoStudy.CompleteOutput turns those
 * bars into the High, Low and Direction line data. KagiParameters holds the box size, period and
 * method that feed that box-size calculation.
 */
namespace SelreVel.Studies
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using Core.API.Price;
    using Core.API.TSC;
    using Properties;
    using Windows.Media;

    [DataContract]
    [Primitive(true)]
	public class KagiStudy : Study
	{
		public KagiStudy()
		{
            this.Parameters = new KagiParameters();
            // The order here is fixed: High, Low, Direction and Close read Lines[0] to Lines[3],
            // and Direction casts index 2, so reordering breaks the accessors.
            this.Lines.AddRange(
                new StudyLine(Resources.High, 2, ThemeColor.Line7, PlotType.Kagi),
                new StudyLine(Resources.Low, 1, ThemeColor.Line8, PlotType.Kagi),
                new DirectionLine(Resources.Direction, 1, ThemeColor.Line3, PlotType.Kagi),
                new StudyLine(Resources.Close, 1, ThemeColor.None, PlotType.NotDrawn));
        }

		public override int BarPitch { get { return 6; } }

		/// <summary>
		/// The study's primary line is the Low line, not the first one added.
		/// </summary>
		public override StudyLine Line { get { return this.Low; } }
		
		[Browsable(false)]
        public StudyLine High { get { return this.Lines[0]; } }

		[Browsable(false)]
        public StudyLine Low { get { return this.Lines[1]; } }

		[Browsable(false)]
        public DirectionLine Direction { get { return (DirectionLine) this.Lines[2]; } }

		[Browsable(false)]
        public StudyLine Close { get { return this.Lines[3]; } }
		
		/// <summary>
		/// UpColor and DownColor are not serialized themselves; they read and write the High and
		/// Low line colors.
		/// </summary>
		[IgnoreDataMember]
		public ThemeColor UpColor { get { return this.High.Color; } set { this.High.Color = value; } }

		[IgnoreDataMember]
        public ThemeColor DownColor { get { return this.Low.Color; } set { this.Low.Color = value; } }

		public override void Calculate(StudyCache cache)
		{
			// On a Kagi chart the cache series already hold Kagi values, so they are assigned
			// directly and no bars are rebuilt.
			if (cache.BarWidth != null && cache.BarWidth.IsKagi)
			{
				this.High.DataArray = cache.HighSeries;
				this.Low.DataArray = cache.LowSeries;
				this.Direction.DirectionArray = cache.DirectionSeries;
				return;
			}
			
			bool calculated = false;

			if (cache.CloseSeries != null && cache.CloseSeries.Count > 0)
			{
				KagiParameters param = (KagiParameters)this.Parameters;
				decimal boxSize = RenkoStudy.CalculateBoxSize(cache.TrueRangeSeries, param.Method, param.Period, param.BoxSize);
				AspenScale scale = AspenScale.scaleFactory(cache.Instrument.InstData.Scale);
				DateTime realTimeDate = cache.EnableTSE ? (cache as StudyCacheDynamic).RealTimeDateTime : cache.TimeSeries[cache.RefBar];
				// The box size becomes an integer in the same feed-price units as the converted
				// closes, so the reversal comparisons use one unit.
				int reversal = PriceUnitBar.ComputeFeedPrice(boxSize, scale);
				List<PriceUnitBar> bars = BuildBarsFromPlainBars(cache, 0, cache.CloseSeries.Count, reversal, scale);
				RenkoStudy.CompleteOutput(cache, bars, realTimeDate, reversal, scale, this.High, this.Low, this.Direction);
				calculated = true;
			}

			// With no close data the outputs are cleared rather than left holding an earlier
			// result.
			if (!calculated)
			{
				this.High.DataArray = null;
				this.Low.DataArray = null;
				this.Direction.DirectionArray = null;
			}
		}

		/// <summary>
		/// Walks closes from firstIndex up to but not including lastIndex and skips NaN values.
		/// currentBar is either changed in place or replaced by AddOrUpdatePlainBar. Only a
		/// replaced bar is appended, so each bar is stored once, and later in-place extensions show
		/// through the stored reference.
		/// </summary>
		private List<PriceUnitBar> BuildBarsFromPlainBars(StudyCache cache, int firstIndex, int lastIndex, int reversal, AspenScale scale)
		{
			IList<double> closeSeries = GetDataSeries(cache, DataSeries.Close);
			IList<DateTime> timeSeries = cache.TimeSeries;
			List<PriceUnitBar> bars = new List<PriceUnitBar>();
			PriceUnitBar currentBar = null;

			for (int i = firstIndex; i < lastIndex; ++i)
			{
				if (!double.IsNaN(closeSeries[i]))
				{
					int close = Function.ComputeFeedPrice((decimal)closeSeries[i], scale);
					DateTime time = timeSeries[i];
					ChangedVals changedVals = AddOrUpdatePlainBar(ref currentBar, close, time, reversal, i);
					if (changedVals == ChangedVals.NEW_BAR_ADDED)
					{
						bars.Add(currentBar);
					}
					else if (changedVals == ChangedVals.ERROR)
					{
						// An ERROR result stops the walk, and the bars gathered so far are
						// returned.
						break;
					}
				}
			}

			return bars;
		}

		/// <summary>
		/// An up bar extends while closes rise and reverses only when a close falls strictly more
		/// than reversal below its close. A down bar works the same way in the other direction. For
		/// example, with an up bar at 100 and reversal 5, a close of 103 extends it to 103. After
		/// that, 98 changes nothing and 97 starts a down bar.
		/// </summary>
		private ChangedVals AddOrUpdatePlainBar(ref PriceUnitBar bar, int close, DateTime time, int reversal, int index)
		{
			int newPoint = close;

			// new bar
			if (bar == null)
			{
				// The first bar starts flat at the first close and counts as UP, so a falling
				// start needs a drop beyond reversal before a DOWN bar appears.
				bar = new PriceUnitBar(
					time,
					newPoint,
					newPoint,
					DirectionField.Direction.UP,
					newPoint,
					newPoint,
					index);

				return ChangedVals.NEW_BAR_ADDED;
			}

			// existing bar
			if (bar.Dir == DirectionField.Direction.UP)
			{
				// new max
				if (newPoint > bar.Close)
				{
					bar.Close = newPoint;
					bar.HighBox = newPoint;
					return ChangedVals.HIGH_CHANGED | ChangedVals.CLOSE_CHANGED;
				}

				// reverse
				if (newPoint < bar.Close - reversal)
				{
					// The new down bar is built from the old bar's close, where the reversal
					// began, and the current point.
					bar = new PriceUnitBar(
								time,
								bar.Close,
								newPoint,
								DirectionField.Direction.DOWN,
								bar.Close,
								newPoint,
								index);
					return ChangedVals.NEW_BAR_ADDED;
				}
			}
			else
			{
				// new min
				if (newPoint < bar.Close)
				{
					bar.Close = newPoint;
					bar.LowBox = newPoint;
					return ChangedVals.LOW_CHANGED | ChangedVals.CLOSE_CHANGED;
				}

				// reverse
				if (newPoint > bar.Close + reversal)
				{
					bar = new PriceUnitBar(
								time,
								newPoint,
								bar.Close,
								DirectionField.Direction.UP,
								bar.Close,
								newPoint,
								index);
					return ChangedVals.NEW_BAR_ADDED;
				}
			}

			// A close inside the reversal band leaves the bar untouched.
			return ChangedVals.NO_CHANGE;
		}
	}

    [DataContract]
    public class KagiParameters : StudyParameters
    {
        [DataMember]
        public decimal BoxSize
        {
            get { return this.boxSize; }
            set
            {
                // A zero or negative box size is ignored, and the previous value (default 1) is
                // kept.
                if (value > 0)
                {
                    this.boxSize = value;
                }
            }
        }
        [DataMember]
        public int Period
        {
            get { return this.period; }
            set { this.period = value; }
        }

        [DataMember]
        public BarWidthVal.PointAndFigureMethod Method
        {
            get { return this.method; }
            set { this.method = value; }
        }
        public override string GetParamValueLabel()
        {
            // No parameter text is shown for this study.
            return "";
        }

        private decimal boxSize = 1;
        private int period = 14;
        private BarWidthVal.PointAndFigureMethod method;
    }
}
