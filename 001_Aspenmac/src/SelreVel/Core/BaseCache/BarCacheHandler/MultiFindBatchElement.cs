/*
 * Groups instruments for one batched request sharing the same find, real-time and fundamentals
 * flags, recording when an instrument was last added and whether the request has been sent. The
 * set starts with one instrument and grows only through addInstrument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Core.BaseCache.Instruments;


namespace SelreVel.Core.BaseCache.BarCacheHandler
{
    class MultiFindBatchElement
    {
        /// <summary>
        /// Local time of construction or of the latest addInstrument call.
        /// </summary>
        private DateTime lastAddTime;
        private bool realTime;
        private bool getFund;
        private bool rqstSent;
        private bool isFind;
        private IList<Instrument> instrumentSet;

        internal MultiFindBatchElement(Instrument firstInstrument, bool isFind, bool realTime, bool getFund)
        {
            this.instrumentSet = new List<Instrument>();
            this.instrumentSet.Add(firstInstrument);
            this.lastAddTime = DateTime.Now;
            this.rqstSent = false;
            this.realTime = realTime;
            this.isFind = isFind;
            this.getFund = getFund;
        }

        internal bool RealTime
        {
            get { return realTime; }
        }
        internal bool GetFund
        {
            get { return getFund; }
        }

        internal bool RequestSent
        {
            get { return rqstSent; }
            set { rqstSent = value; }
        }

        internal DateTime LastAddTime
        {
            get { return lastAddTime; }
        }

        internal IList<Instrument> InstrumentSet
        {
            get { return instrumentSet; }
        }

        internal bool IsFind
        {
            get { return isFind; }

        }
        /// <summary>
        /// Skips an instrument already in the set by Contains equality, but refreshes lastAddTime
        /// either way, so re-adding an existing instrument still counts as recent activity.
        /// </summary>
        internal void addInstrument(Instrument inst)
        {
            if (!this.instrumentSet.Contains(inst))
            {
                this.instrumentSet.Add(inst);
            }
            this.lastAddTime = DateTime.Now;
        }
    }
}
