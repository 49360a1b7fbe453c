/*
 * Builds a running volume total from the close and volume series. Each bar's volume is added while
 * the close trend is up and subtracted while it is down. Moves no larger than the minimum tick
 * value leave the trend unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies {

	[DataContract]

	public class TradeVolumeIndex : Study {

        #region Constructors

		public TradeVolumeIndex() {
			Parameters = new TradeVolumeParameters();
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.Add(new StudyLine(Resources.Tvi, 1, ThemeColor.ForeColor, PlotType.Line));
		}
        #endregion

        #region Script Methods

		public override void Calculate(StudyCache cache) {
			IList<double> closeSeries = cache.CloseSeries;
			IList<double> volSeries = cache.VolumeSeries;

			if (closeSeries == null || volSeries == null) {
				Line.DataArray = null;
				return;
			}

			// Only bars present in both series are used.
			int count = 
                Math.Min(closeSeries.Count, volSeries.Count);

			List<double> tviArray = new List<double>(count);
			// Direction starts as Accumulate, so the first scored bar adds its volume unless its
			// move is clearly downward.
			TradeVolumeDirection direction = TradeVolumeDirection.Accumulate;
			double priorClose = double.NaN;
			double minTickValue = ((TradeVolumeParameters)Parameters).MinimumTickValue;
			double total = 0;

			for (int i = 0; i < count; i++) {
				double close = closeSeries[i];
				double vol = volSeries[i];

				if (!double.IsNaN(close) && !double.IsNaN(vol)) {
					// The first valid bar has no prior close and gets NaN. Bars with a NaN close
					// or volume also get NaN and do not update the prior close.
					if (!double.IsNaN(priorClose)) {
						double tick = close - priorClose;

						// With a minimum tick of 0.25, a move of +0.5 switches to accumulate, −0.5
						// switches to distribute, and +0.1 keeps the last direction.
						if (tick > minTickValue) {
							direction = TradeVolumeDirection.Accumulate;
						} else if (tick < -minTickValue) {
							direction = TradeVolumeDirection.Distribute;
						} 

						if (direction == TradeVolumeDirection.Accumulate)
							total += vol;
						else
							total -= vol;

						tviArray.Add(total);
					} else
						tviArray.Add(double.NaN);

					priorClose = close;
				} else
					tviArray.Add(double.NaN);
			}

			Line.DataArray = tviArray;
		}
        #endregion
    }
}
