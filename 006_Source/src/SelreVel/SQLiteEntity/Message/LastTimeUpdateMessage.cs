/*
 * Builds a TSEExtendBar snapshot of the latest bar for a bars request, taking symbol and bar width
 * from the request. The snapshot's values come either from a bars response or from a study cache,
 * and GetTSEExtendBar returns it, or null before either setter runs.
 */
using SelreVel.Core.BaseCache.TimeSeries.DataManagers;
using SQLiteEntity;
using System.Linq;

namespace SelreVel.SQLiteEntity.Message
{
    public class LastTimeUpdateMessage : TSSRequestMessage
    {
        public TSEExtendBar TseBar;

        public LastTimeUpdateMessage(string requestId)
        {
            RequestId = requestId;
        }

        public TSEExtendBar GetTSEExtendBar()
        {
            if (TseBar == null)
            {
                return null;
            }
            return TseBar;
        }

        /// <summary>
        /// Null V and A leave those fields at their defaults, while null B and S are set to 0.0
        /// explicitly.
        /// </summary>
        public void SetTSEExtendBar(GetBarsRequestMessage getBarsReq, GetBarsResponseMessage getBarsResp)
        {
            var ext = new TSEExtendBar();
            ext.Symbol = getBarsReq.Symbol;
            ext.BarWidthType = getBarsReq.BarType;
            ext.BarWidthVal = getBarsReq.BarWidth;
            ext.LastTimeUpdate = getBarsResp.LastTimeUpdate;
            if (getBarsResp.Bars != null)
            {
                var lastBar = getBarsResp.Bars.LastOrDefault();
                ext.BarDateTime = lastBar.D;
                if (lastBar.V != null) ext.Volume = (double)lastBar.V;
                if (lastBar.A != null) ext.ATOVolume = (double)lastBar.A;
                ext.BuyVolume = lastBar.B != null ? lastBar.B.Value : 0.0;
                ext.SellVolume = lastBar.S != null ? lastBar.S.Value : 0.0;
            }
            TseBar = ext;
        }

        public void SetTSEExtendBar(GetBarsRequestMessage getBarsReq, DbStudyCache dbStudyCache)
        {
            var ext = new TSEExtendBar();
            ext.Symbol = getBarsReq.Symbol;
            ext.BarWidthType = getBarsReq.BarType;
            ext.BarWidthVal = getBarsReq.BarWidth;
            ext.LastTimeUpdate = dbStudyCache.LastTimeUpdate;
            // The bar time is taken only when the buy and sell series are equally long and
            // non-empty, using the last buy index: 5 buy values read TimeSeries[4].
            if (dbStudyCache.TimeSeries != null && dbStudyCache.BuyVolumeSeries != null && dbStudyCache.SellVolumeSeries != null && dbStudyCache.BuyVolumeSeries.Count > 0 && dbStudyCache.BuyVolumeSeries.Count == dbStudyCache.SellVolumeSeries.Count)
            {
                ext.BarDateTime = dbStudyCache.TimeSeries[dbStudyCache.BuyVolumeSeries.Count - 1];
            }
            if (dbStudyCache.VolumeSeries != null)
            {
                // Each series gives its last value, and an empty series gives the element type's
                // default.
                ext.Volume = dbStudyCache.VolumeSeries.LastOrDefault();
            }
            if (dbStudyCache.ATOVolume != null)
            {
                ext.ATOVolume = dbStudyCache.ATOVolume.LastOrDefault();
            }
            if (dbStudyCache.BuyVolumeSeries != null)
            {
                ext.BuyVolume = dbStudyCache.BuyVolumeSeries.LastOrDefault();
            }
            if (dbStudyCache.SellVolumeSeries != null)
            {
                ext.SellVolume = dbStudyCache.SellVolumeSeries.LastOrDefault();
            }

            TseBar = ext;
        }
    }


}
