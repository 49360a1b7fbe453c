/*
 * Computes Bollinger band width: the static Calculate divides the gap between the top and bottom
 * bands by the middle average at each index. The instance Calculate builds those bands with
 * BollingerBands' simpler overload, using the shared BollingerParameters, then passes them in.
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
    public class BollingerBandWidth : Study
    {
        public BollingerBandWidth()
        {
            this.Parameters = new BollingerParameters();
            this.DefaultScale = Core.API.Price.AspenScale.AspenScaleDecimal2;
            this.Lines.Add(new StudyLine(Resources.Bbw, 1, ThemeColor.Typ1Color15, PlotType.Line));
        }

        public override void Calculate(StudyCache cache)
        {
            BollingerParameters parms = (BollingerParameters)this.Parameters;
            this.Shift = parms.Shift;
            List<double> topBBand, bottomBBand;
            IList<double> middleBBand = BollingerBands.Calculate(GetDataSeries(cache, parms.Price), parms, out topBBand, out bottomBBand);
            this.Line.DataArray = Calculate(topBBand, middleBBand, bottomBBand);
        }

        public static IList<double> Calculate(IList<double> topBand, IList<double> middleBand, IList<double> bottomBand)
        {
            if (topBand == null || middleBand == null || bottomBand == null)
                return null;
            int minLen = MathEx.Min(topBand.Count, middleBand.Count, bottomBand.Count);
            List<double> outputSeries = new List<double>(minLen);
            for (int i = 0; i < minLen; i++)
            {
                double tBand = topBand[i];
                double bBand = bottomBand[i];
                double mBand = middleBand[i];
                // A zero middle band would divide by zero, so it gives NaN, as any NaN input does.
                // For example, top 104, bottom 96 and middle 100 give 8 / 100 = 0.08.
                if (!Double.IsNaN(tBand) && !Double.IsNaN(bBand) && !Double.IsNaN(mBand) && mBand != 0)
                {
                    outputSeries.Add((tBand - bBand) / mBand);
                }
                else
                {
                    outputSeries.Add(Double.NaN);
                }
            }
            return outputSeries;
        }
    }
}
