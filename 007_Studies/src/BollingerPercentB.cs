/*
 * Computes Bollinger %B: where the close sits between the bands, on a scale where 0 is the bottom
 * band and 100 the top. The instance Calculate builds the top and bottom bands from the price
 * chosen in BollingerParameters and discards the average. It then passes the cache's close series
 * and those bands to the static Calculate.
 */
using System;
using System.Collections.Generic;
using SelreVel;
using System.Runtime.Serialization;
using SelreVel.Windows.Media;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
    [DataContract]
    public class BollingerPercentB : Study
    {
        public BollingerPercentB()
        {
            this.Parameters = new BollingerParameters();
            this.DefaultScale = Core.API.Price.AspenScale.AspenScaleDecimal2;
            Lines.AddRange(new StudyLine[]
			{
				new StudyLine(Resources.PercB, 1, ThemeColor.Typ1Color15, PlotType.Line),
				new HorizontalLine(Resources.Zero, 50, ThemeColor.Typ1Color10, DashStyles.Dash)
			});
        }

        public override void Calculate(StudyCache cache)
        {
            BollingerParameters parms = (BollingerParameters)this.Parameters;
            this.Shift = parms.Shift;
            List<double> topBBand, bottomBBand;
            BollingerBands.Calculate(GetDataSeries(cache, parms.Price), parms, out topBBand, out bottomBBand);
            // The bands come from parms.Price, but the position is always measured with the close
            // series, whatever that setting is.
            this.Line.DataArray = Calculate(cache.CloseSeries, topBBand, bottomBBand);
        }

        public static IList<double> Calculate(
            IList<double> closes, IList<double> topBand, IList<double> bottomBand)
        {
            if (closes == null || topBand == null || bottomBand == null)
                return null;
            int minLen = MathEx.Min(closes.Count, topBand.Count, bottomBand.Count);
            List<double> outputSeries = new List<double>(minLen);
            for (int i = 0; i < minLen; i++)
            {
                double close = closes[i];
                double tBand = topBand[i];
                double bBand = bottomBand[i];
                double output;
                if (!Double.IsNaN(close) && !Double.IsNaN(tBand) && !Double.IsNaN(bBand))
                {
                    double spread = tBand - bBand;
                    // Equal bands leave no range to place the close in, so the point is NaN.
                    if (spread != 0)
                    {
                        // For example, a close of 102 with bands of 104 and 96 gives (102 - 96) /
                        // 8 * 100 = 75. Closes outside the bands give values below 0 or above 100.
                        output = ((close - bBand) / spread) * 100;
                    }
                    else
                    {
                        output = Double.NaN;
                    }
                }
                else
                {
                    output = Double.NaN;
                }
                outputSeries.Add(output);
            }
            return outputSeries;
        }
    }
}
