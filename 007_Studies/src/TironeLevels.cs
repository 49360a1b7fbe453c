using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies {

	[DataContract]
    
	[Overlay(true)] public class TironeLevels : Study {

        #region Variables

		TironeMethod oldMethod;

        #endregion

        #region Constructors

		public TironeLevels() {
			// Parameters and lines start in MidpointAndMean mode, so all eight lines carry values
			// by default.
			Parameters = new TironeParameters(TironeMethod.MidpointAndMean);

			oldMethod = TironeMethod.MidpointAndMean;
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.AddRange(new StudyLine[] {
				new StudyLine(Resources.Top, 1, ThemeColor.ChartLine7, PlotType.Line, DashStyles.DashDot),
				new StudyLine(Resources.Ctr, 1, ThemeColor.ChartLine8, PlotType.Line, DashStyles.Dot),
				new StudyLine(Resources.Btm, 1, ThemeColor.ChartLine12, PlotType.Line, DashStyles.DashDot),
				new StudyLine(Resources.Exh, 1, ThemeColor.ChartLine6, PlotType.Line, DashStyles.Dash),
				new StudyLine(Resources.Rgh, 1, ThemeColor.ChartLine6, PlotType.Line, DashStyles.DashDot),
				new StudyLine(Resources.Adj, 1, ThemeColor.ChartLine16, PlotType.Line, DashStyles.Dot),
				new StudyLine(Resources.Rgl, 1, ThemeColor.ChartLine10, PlotType.Line, DashStyles.DashDot),
				new StudyLine(Resources.Exl, 1, ThemeColor.ChartLine10, PlotType.Line, DashStyles.Dash)
			});
		}
        #endregion

        #region Script Methods

		public override void Calculate(StudyCache cache) {
			TironeParameters parms = (TironeParameters)Parameters;
			IList<double> high = cache.HighSeries;
			IList<double> low = cache.LowSeries;
			IList<double> close = cache.CloseSeries;
			int period = parms.Period;

			if (high == null || low == null || close == null) {
				foreach (StudyLine line in Lines)
					line.DataArray = null;

				return;
			}

			// The cast requires the cache passed here to be a StudyCacheDynamic. Any other cache
			// type throws.
			StudyCacheDynamic cacheDynamic = (StudyCacheDynamic)cache;
			int count = Math.Min(high.Count, low.Count);
			count = Math.Min(count, close.Count);
			// Bars past the later of RefBar and RealtimeCurBar are ignored. With RefBar 40 and
			// RealtimeCurBar 45, at most 46 bars are used.
			count = Math.Min(count, 
				cacheDynamic.RefBar < cacheDynamic.RealtimeCurBar ? 
					cacheDynamic.RealtimeCurBar + 1 : cacheDynamic.RefBar + 1);

			// An empty series returns early and leaves the lines with whatever they held before.
			if (count == 0)
				return;

			int posn = count - 1;
			double settlement = close[posn];

			// Steps back from the newest bar to the last close that is not NaN. posn stops at 0
			// even if every close is NaN.
			while (double.IsNaN(settlement) && posn > 0)
				settlement = close[--posn];

			// The span covers period bars before the settlement bar, clamped at the first bar.
			// With posn 100 and period 55 it runs from 45 to 100.
			int start = posn - period;

			if (start < 0)
				start = 0;

			double highestHigh = Function.HighestHigh(high, start, posn);
			double lowestLow = Function.LowestLow(low, start, posn);
			// Worked example: high 120, low 90 and settlement 105 give middle 105.
			double middle = (highestHigh + lowestLow + settlement) / 3;

			double nan = double.NaN;

			if (parms.Method == TironeMethod.Midpoint || 
				parms.Method == TironeMethod.MidpointAndMean) {
				// With high 120 and low 90: top exhaustion 110, center 105, bottom exhaustion 100.
				double topExhaustion = highestHigh - ((highestHigh - lowestLow) / 3);
				double center = ((highestHigh - lowestLow) / 2) + lowestLow;
				double bottomExhaustion = ((highestHigh - lowestLow) / 3) + lowestLow;
				
				Lines[0].DataArray = Function.CreateArrayByPeriod(
                    close, topExhaustion, start, posn);
				Lines[1].DataArray = Function.CreateArrayByPeriod(
                    close, center, start, posn);
				Lines[2].DataArray = Function.CreateArrayByPeriod(
                    close, bottomExhaustion, start, posn);

				// In Midpoint-only mode, the five mean lines are set to NaN so earlier mean levels
				// disappear.
				if (parms.Method != TironeMethod.MidpointAndMean) {
					Lines[3].DataArray = Function.CreateArrayByPeriod(close, nan, start, posn);
					Lines[4].DataArray = Function.CreateArrayByPeriod(close, nan, start, posn);
					Lines[5].DataArray = Function.CreateArrayByPeriod(close, nan, start, posn);
					Lines[6].DataArray = Function.CreateArrayByPeriod(close, nan, start, posn);
					Lines[7].DataArray = Function.CreateArrayByPeriod(close, nan, start, posn);
				}
			}

			if (parms.Method == TironeMethod.Mean || parms.Method == TironeMethod.MidpointAndMean)
            {
				// With high 120, low 90 and middle 105: adjusted top 135, reversal top 120,
				// projection 105, reversal bottom 90, adjusted bottom 75.
				double reversalTopAdjusted = highestHigh - lowestLow + middle;
				double reversalTop = (middle * 2) - lowestLow;
				double projection = middle;
				double reversalBottom = (middle * 2) - highestHigh;
				double reversalBotAdjusted = middle - (highestHigh - lowestLow);

				// In Mean-only mode, the three midpoint lines are set to NaN.
				if (parms.Method != TironeMethod.MidpointAndMean) {
					Lines[0].DataArray = Function.CreateArrayByPeriod(close, nan, start, posn);
					Lines[1].DataArray = Function.CreateArrayByPeriod(close, nan, start, posn);
					Lines[2].DataArray = Function.CreateArrayByPeriod(close, nan, start, posn);
				}

				Lines[3].DataArray = Function.CreateArrayByPeriod(close, reversalTopAdjusted, start, posn);
				Lines[4].DataArray = Function.CreateArrayByPeriod(close, reversalTop, start, posn);
				Lines[5].DataArray = Function.CreateArrayByPeriod(close, projection, start, posn);
				Lines[6].DataArray = Function.CreateArrayByPeriod(close, reversalBottom, start, posn);
				Lines[7].DataArray = Function.CreateArrayByPeriod(close, reversalBotAdjusted, start, posn);
			}

			if (parms.Method != oldMethod) {
				oldMethod = parms.Method;
			}
		}

		void SetLineNames(TironeMethod method) {
			if (method == TironeMethod.Midpoint) {
				Lines[0].Label = Resources.Top;
				Lines[1].Label = Resources.Ctr;
				Lines[2].Label = Resources.Btm;
				Lines[3].Label = "";
				Lines[4].Label = "";

				Lines[0].DashStyle = DashStyles.DashDot;
				Lines[1].DashStyle = DashStyles.Dot;
				Lines[2].DashStyle = DashStyles.DashDot;
			} else {
				Lines[0].Label = Resources.Exh;
				Lines[1].Label = Resources.Rgh;
				Lines[2].Label = Resources.Adj;
				Lines[3].Label = Resources.Rgl; 
				Lines[4].Label = Resources.Exl;
				Lines[0].DashStyle = DashStyles.Dash;
				Lines[1].DashStyle = DashStyles.DashDot;
				Lines[2].DashStyle = DashStyles.Dot;
				Lines[3].DashStyle = DashStyles.DashDot;
				Lines[4].DashStyle = DashStyles.Dash;
			}
		}
        #endregion
    }
}
