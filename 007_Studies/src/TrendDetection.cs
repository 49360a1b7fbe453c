/*
 * Classifies each bar's trend from an exponential moving average of a price list.
 * MAVTrendDetection compares each average with the previous one, giving UpTrend when it rises,
 * DownTrend when it falls and Sideway when it is flat or undefined.
 */
using System;
using System.Collections.Generic;

namespace SelreVel.Studies
{
    public abstract class TrendDetection
    {
        public enum TrendDetectionMethod
        {
            TREND_METHOD_EMA = 1,
            TREND_METHOD_LR = 2
        }

        public enum Trend
        {
            UpTrend,
            DownTrend,
            Sideway
        }

        public abstract IList<Trend> GetTrends();
    }

    public class MAVTrendDetection : TrendDetection
    {
        IList<double> _priceList;
        CandleSignalParameters parameters;

        public MAVTrendDetection(IList<double> priceList, CandleSignalParameters param)
        {
            _priceList = priceList;
            parameters = param;
        }

        /// <summary>
        /// Produces one Trend per input price, which CandlestickPattern relies on to index trends
        /// by candle. Bars where the average is NaN count as Sideway, and so do bars where it is
        /// unchanged.
        /// </summary>
        public override IList<Trend> GetTrends()
        {
            IList<TrendDetection.Trend> trendlist = new List<TrendDetection.Trend>();

            // Use Exponential MA function to calculate moving average
            IList<double> maList = MovingAverage.CalculateMovingAverage(
                _priceList, MovingAverageType.Exponential, parameters.TrendPeriod, parameters.GapFill);

            int cnt = _priceList.Count;

            for (int i = 0; i < cnt; i++)
            {
                // no trend for insufficient data
                if (Double.IsNaN(maList[i]))
                {
                    trendlist.Add(TrendDetection.Trend.Sideway);
                }
                else if (maList[i] > maList[i - 1])
                {
                    trendlist.Add(TrendDetection.Trend.UpTrend);
                }
                else if (maList[i] < maList[i - 1])
                {
                    trendlist.Add(TrendDetection.Trend.DownTrend);
                }
                else
                {
                    trendlist.Add(TrendDetection.Trend.Sideway);
                }
            }

            return trendlist;
        }

    }
}
