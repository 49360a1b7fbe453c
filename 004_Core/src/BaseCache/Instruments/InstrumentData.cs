/*
 * Holds an instrument's master-table data behind abstract accessors that a subclass implements
 * against its byte layout, and derives sessions, recent ticks and default settings from them.
 * Sessions are read once through getOpenCloseTime and cached until ClearCachedOpenCloseTimes drops
 * the cache. Ticks sit in a ring of TickBufLen slots positioned by TickCnt; LastTick maps a
 * recency rank to a slot, and both MasterTableTicks and NewTicksSinceLastUpdate go through it. Two
 * static exchange lists are set from outside and shared by every instance.
 */
using System;
using System.Collections.Generic;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.BaseCache.Instruments
{
    /// <summary>
    /// The data of an instrument as the server keeps it (its "master table" entry): prices, sizes, times,
    /// sessions, the last ticks... A subclass reads them from the server's layout (LegacyInstrument);
    /// the members below that are not abstract are worked out from the abstract ones.
    /// </summary>
    public abstract class InstrumentData
    {
        /// <summary>The days of the week an instrument trades when it says nothing else: Monday to Friday (bits 1 to 5).</summary>
        public const int WEEKDAYS = 62;

        /// <summary>The permission bits of an instrument's data: no daily (and intraday) bars, no intraday bars.</summary>
        public const byte PREMISSION_AUTHORIZED = 0x01;
        /// <summary>
        /// This is a different bit from PREMISSION_AUTHORIZED, so both flags can be held in one
        /// byte and tested separately with a mask.
        /// </summary>
        public const byte PREMISSION_INTRADAY = 0x02;

        /// <summary>The symbol and description once read from the data.</summary>
        protected string mySymbol;
        /// <summary>
        /// Kept for subclasses; this class itself reads the abstract Symbol property, not these
        /// fields.
        /// </summary>
        protected string myDescription;

        /// <summary>
        /// A null value means the sessions have not been read yet. OpenCloseTimes fills it and
        /// ClearCachedOpenCloseTimes resets it. Callers get this same list instance, so a caller
        /// who edits it also edits the cache.
        /// </summary>
        private List<OpenCloseTime> cachedOpenCloseTimes;

        /// <summary>The exchanges whose volumes count lots, and those whose instruments are warrants or derivative warrants (the client's settings).</summary>
        private static List<int> lotVolumeExchanges = new List<int>();
        /// <summary>
        /// Both lists are static, so every instrument sees the same settings. The setters replace
        /// them as a whole rather than editing them in place.
        /// </summary>
        private static List<int> warrantOrDWExchanges = new List<int>();

        /// <summary>The symbols that extend this instrument's quote (more of its data under other symbols).</summary>
        public IList<string> ExtensionSymbols { get; set; }

        public bool HasExtensionSymbol
        {
            // A null list and an empty list both count as having no extension symbols.
            get { return ExtensionSymbols != null && ExtensionSymbols.Count > 0; }
        }

        public static void setLotVolumeExchanges(IList<int> exchNumList)
        {
            // Copying the caller's list means later changes to that list have no effect here. A
            // null argument becomes an empty list, so readers never meet a null.
            lotVolumeExchanges = exchNumList == null ? new List<int>() : new List<int>(exchNumList);
        }

        public static void setWarrantOrDWExchanges(IList<int> exchNumList)
        {
            // Same rules as setLotVolumeExchanges: the argument is copied, and null gives an empty
            // list.
            warrantOrDWExchanges = exchNumList == null ? new List<int>() : new List<int>(exchNumList);
        }

        /// <summary>
        /// The setters and indexed getters below are implemented by the subclass against its
        /// layout. SessionTime checks its index against MaxPeriods before calling getOpenCloseTime.
        /// StockBid and StockAsk pass their index straight through.
        /// </summary>
        internal abstract void SetBase100(bool value);
        internal abstract void SetCurrencyType(int value);
        public abstract void SetDollars(float value);
        internal abstract void SetEuropean(bool value);
        internal abstract void SetExchNum(int value);
        internal abstract void SetExpire(DateTime value);
        internal abstract void SetMinTick(int value);
        internal abstract void SetScale(InstEnums.ScaleFactors value);
        internal abstract void SetStrike(int value);
        internal abstract void SetStrikeScale(InstEnums.ScaleFactors value);
        internal abstract void SetUSymb(string value);
        internal abstract void SetVolatility(int value);
        protected abstract Dividend getDividend(int indx);
        protected abstract int getForward(int indx);
        protected abstract OpenCloseTime getOpenCloseTime(int indx);
        protected abstract int getSesHigh(int indx);
        protected abstract int getSesLow(int indx);
        protected abstract BidAsk getStockAsk(int indx);
        protected abstract BidAsk getStockBid(int indx);
        protected abstract TimeAndSalesTick getTick(int indx);
        internal abstract void pack_Expire(int value);
        internal abstract void setOpenCloseTime(int indx, int openTime, int closeTime, int tZ);
        protected abstract void setStockAskDelta(int indx, int value);
        protected abstract void setStockAskSize(int indx, int value);
        protected abstract void setStockAskTB(int indx, int value);
        protected abstract void setStockBidAskBase(int value);
        protected abstract void setStockBidDelta(int indx, int value);
        protected abstract void setStockBidSize(int indx, int value);
        protected abstract void setStockBidTB(int indx, int value);
        /// <summary>
        /// The Max* counts and TickBufLen give the number of slots in each indexed area. The loops
        /// in this class use them as upper bounds.
        /// </summary>
        internal abstract byte[] LegacyContractRawBytes { get; }
        public abstract int ServerInum { get; }
        internal abstract int LegacyInstrumentSize { get; }
        public abstract int MaxPeriods { get; }
        public abstract int MaxBidAsk { get; }
        public abstract int MaxBidAskDelta { get; }
        public abstract int MaxDivs { get; }
        public abstract int MaxForwards { get; }
        public abstract int MaxSesHighLows { get; }
        public abstract int TickBufLen { get; }
        internal abstract string Symbol { get; }
        internal abstract string Description { get; set; }
        public abstract bool IsFlex { get; set; }
        public abstract int ExchNum { get; }
        public abstract InstrumentType InstType { get; }
        public abstract float Dollars { get; }
        public abstract int Volatility { get; }
        public abstract InstEnums.TradeRules TradeRules { get; }
        public abstract InstEnums.ScaleFactors Scale { get; }
        public abstract bool Delayed { get; }
        public abstract bool CashSettlement { get; }
        public abstract bool UserExpire { get; }
        public abstract int TSAdjust { get; }
        public abstract bool Shift { get; }
        public abstract bool Base100 { get; }
        public abstract bool Half64ths { get; }
        public abstract bool InInfoFile { get; }
        public abstract bool YesterdaysVol { get; }
        public abstract bool YesterdaysOI { get; }
        public abstract int HolidayID { get; }
        public abstract int Usage { get; }
        public abstract int CurrencyType { get; }
        /// <summary>
        /// NewTicksSinceLastUpdate treats this as a running tick count. The difference between two
        /// snapshots of the same instrument is taken as the number of ticks that arrived between
        /// them.
        /// </summary>
        public abstract int Tickstamp { get; set; }
        public abstract int Cycle { get; set; }
        public abstract DateTime UpDOC { get; }
        public abstract int Last { get; set; }
        public abstract int Trade { get; set; }
        public abstract int Bid { get; set; }
        public abstract int Ask { get; set; }
        public abstract int High { get; set; }
        public abstract int Low { get; set; }
        public abstract int Prev { get; set; }
        public abstract int Net { get; set; }
        public abstract int Open { get; set; }
        public abstract int VWAP { get; set; }
        public abstract DateTime LastTime { get; }
        public abstract int Value { get; set; }
        public abstract int ScaleFactor { get; }
        public abstract bool MultDiv { get; }
        public abstract bool Volume1 { get; }
        public abstract bool SpansWE { get; }
        public abstract bool OptHasYearCode { get; }
        public abstract bool EquityMonthCodes { get; }
        public abstract bool FeedSetOCA { get; }
        public abstract bool Stale { get; }
        public abstract int Volume { get; set; }
        public abstract int TVol { get; set; }
        public abstract int DnTick { get; set; }
        public abstract int UpTick { get; set; }
        public abstract int High52 { get; set; }
        public abstract int Low52 { get; set; }
        public abstract int MidPrice { get; }
        public abstract int Adjust { get; }
        public abstract BarBuffer CBar { get; set; }
        public abstract int HoldPrice { get; set; }
        public abstract int HoldLast { get; set; }
        public abstract DateTime HoldTime { get; }
        public abstract int HoldSize { get; set; }
        public abstract AspenBate HoldBate { get; }
        public abstract int AvgDelta { get; set; }
        public abstract AspenBate Bate { get; set; }
        public abstract int LastSize { get; set; }
        public abstract int TradeSize { get; set; }
        public abstract int BidSize { get; set; }
        public abstract int AskSize { get; set; }
        public abstract int TradeTOD { get; set; }
        public abstract int BidTOD { get; set; }
        public abstract int AskTOD { get; set; }
        /// <summary>
        /// LastTick uses this as the ring position just after the newest tick.
        /// </summary>
        public abstract int TickCnt { get; set; }
        public abstract int LastExch { get; set; }
        public abstract int TradeExch { get; set; }
        public abstract int BidExch { get; set; }
        public abstract int AskExch { get; set; }
        public abstract int Condition { get; set; }
        public abstract int XLists { get; }
        public abstract bool CheckTics { get; }
        public abstract bool NewDay { get; set; }
        public abstract bool Active { get; }
        public abstract bool OptUList { get; }
        public abstract bool VolFlag { get; }
        public abstract bool NewsAlert { get; set; }
        public abstract bool High52Alert { get; set; }
        public abstract bool Low52Alert { get; set; }
        public abstract bool InBasket { get; }
        public abstract bool WSInSync { get; }
        public abstract bool ChkRap { get; }
        public abstract bool FeedRsvd1 { get; }
        public abstract bool FeedRsvd2 { get; }
        public abstract AspenBate TradeBate { get; set; }
        public abstract int MinTick { get; }
        public abstract int BidAskBase { get; }
        public abstract int EPS { get; set; }
        public abstract int DivType { get; }
        public abstract int MarketCenter { get; }
        public abstract int BidTickInd { get; }
        public abstract int TradeSide { get; set; }
        public abstract float Yield { get; set; }
        public abstract float BYield { get; set; }
        public abstract float AYield { get; set; }
        public abstract float YieldHst { get; set; }
        public abstract float YieldChg { get; set; }
        public abstract int Coupon { get; }
        public abstract string Issuer { get; }
        public abstract int Rating { get; }
        public abstract int Payments { get; }
        public abstract int Mature { get; }
        public abstract int CallDate { get; }
        public abstract string Bank { get; }
        public abstract int FxDOC { get; }
        public abstract int FxMod { get; }
        public abstract int FxPre { get; }
        public abstract int FxPost { get; }
        public abstract int TS1Low { get; }
        public abstract int FwdTerm { get; }
        public abstract string ContribID { get; }
        public abstract int Settle { get; set; }
        public abstract int OI { get; set; }
        public abstract int Open2 { get; set; }
        public abstract int Close { get; set; }
        public abstract int Close2 { get; set; }
        public abstract int TotOI { get; set; }
        public abstract int TotVol { get; set; }
        public abstract DateTime Expire { get; }
        public abstract int Ask5Price { get; }
        public abstract int Ask5Size { get; }
        public abstract int Bid5Price { get; }
        public abstract int Bid5Size { get; }
        public abstract int SesLast { get; }
        public abstract int SesOpen { get; }
        public abstract int SesPrev { get; }
        public abstract int SesTVol { get; }
        public abstract int SesUpTick { get; }
        public abstract int SesDnTick { get; }
        public abstract int Strike { get; set; }
        public abstract float OrgStrike { get; set; }
        public abstract int UScale { get; set; }
        public abstract int TimeFrame { get; set; }
        public abstract int StrikeScale { get; }
        public abstract bool European { get; }
        public abstract bool UserStrike { get; }
        public abstract bool TrackingUPrice { get; }
        public abstract int UPriceRecent { get; set; }
        public abstract int UPriceBid { get; set; }
        public abstract int UPriceAsk { get; set; }
        public abstract string USymb { get; }
        public abstract OBidAsk OBid { get; }
        public abstract OBidAsk OAsk { get; }
        public abstract SpreadLeg SpreadLeg1 { get; }
        public abstract SpreadLeg SpreadLeg2 { get; }

        /// <summary>The trading sessions (open and close times), as many as the instrument has.</summary>
        public List<OpenCloseTime> OpenCloseTimes
        {
            // Reads slots 0 to MaxPeriods-1 and drops null or empty ones, so gaps collapse. For
            // example, if slots 0 and 2 hold sessions and slot 1 is empty, the list has two
            // entries and its index 1 is slot 2. List positions therefore need not match the slot
            // indexes that SessionTime takes.
            get
            {
                // The field is read once into a local, so the getter returns the list it checked
                // even if the cache is cleared in between.
                List<OpenCloseTime> list = cachedOpenCloseTimes;
                if (list == null)
                {
                    list = new List<OpenCloseTime>();
                    for (int i = 0; i < MaxPeriods; i++)
                    {
                        OpenCloseTime oc = getOpenCloseTime(i);
                        if (oc != null && !oc.IsEmpty)
                            list.Add(oc);
                    }
                    // An empty list is cached too, so an instrument with no sessions is not
                    // rescanned on every call.
                    cachedOpenCloseTimes = list;
                }
                return list;
            }
        }

        /// <summary>Forgets the sessions read before (they changed).</summary>
        protected void ClearCachedOpenCloseTimes()
        {
            // Without this call, OpenCloseTimes keeps returning the sessions it read before. The
            // next read rebuilds the list from getOpenCloseTime.
            cachedOpenCloseTimes = null;
        }

        /// <summary>The day's volume in lots (the master table counts stocks and indices in lots).</summary>
        public virtual long LotVolume
        {
            // By default this is just Volume widened to long. Subclasses can override it.
            get { return Volume; }
        }

        /// <summary>The day's volume bought and sold (at the ask and at the bid); 0 when the data does not tell.</summary>
        public virtual double BuyVol
        {
            // The value 0 stands for "unknown", not for a measured zero.
            get { return 0; }
        }

        public virtual double SellVol
        {
            get { return 0; }
        }

        /// <summary>The time zone of the first session.</summary>
        public int TimeZone1
        {
            get
            {
                // Reads slot 0 directly rather than the cached list, so an empty first session
                // still yields its stored time zone. Only a null slot gives 0.
                OpenCloseTime oc = getOpenCloseTime(0);
                return oc == null ? 0 : oc.TimeZone;
            }
        }

        /// <summary>The open of the first session, in minutes after midnight.</summary>
        public int OpenTime1
        {
            get
            {
                // A null slot gives 0, which looks the same as a session opening at midnight.
                OpenCloseTime oc = getOpenCloseTime(0);
                return oc == null ? 0 : oc.Open;
            }
        }

        /// <summary>The days of the week the instrument trades, a bit a day (bit 0 Sunday).</summary>
        public virtual int TradingDOWs
        {
            // 62 is 2+4+8+16+32: bits 1 to 5 set, with bit 0 (Sunday) and bit 6 clear.
            get { return WEEKDAYS; }
        }

        /// <summary>The decimals of the volume fields.</summary>
        public virtual int VolScale
        {
            get { return 0; }
        }

        /// <summary>True when the volumes are counted in lots rather than shares.</summary>
        public virtual bool IsVolumeInLot
        {
            get { return false; }
        }

        /// <summary>The symbol the server knows the instrument by.</summary>
        public virtual string ActualSymbol
        {
            // By default this is the same as Symbol; subclasses may return another name.
            get { return Symbol; }
        }

        /// <summary>The exchange number.</summary>
        public int Exchange
        {
            get { return ExchNum; }
        }

        /// <summary>The last ticks of the master table, the newest first.</summary>
        public List<TimeAndSalesTick> MasterTableTicks
        {
            get
            {
                // A new list is built on each call, so callers may reorder or edit it freely.
                List<TimeAndSalesTick> ticks = new List<TimeAndSalesTick>();
                // Ranks 1 to TickBufLen give the newest tick first. Slots that return null, or
                // whose time is AspenDate.NO_DATE, are not filled and are skipped. The result
                // never holds more than TickBufLen ticks.
                for (int i = 1; i <= TickBufLen; i++)
                {
                    TimeAndSalesTick tick = LastTick(i);
                    if (tick != null && tick.Time != AspenDate.NO_DATE)
                        ticks.Add(tick);
                }
                return ticks;
            }
        }

        /// <summary>The n-th newest tick (1 is the newest).</summary>
        public TimeAndSalesTick LastTick(int n)
        {
            int len = TickBufLen;
            // Returns null for an empty buffer or a rank outside 1 to TickBufLen.
            if (len <= 0 || n < 1 || n > len)
                return null;
            // C#'s % keeps the sign of the dividend, so the extra "+ len) % len" folds a negative
            // remainder back into 0 to len-1. For example, with len 8 and TickCnt 3: rank 1 gives
            // slot 2, and rank 4 gives (-1 % 8 = -1, +8 = 7) slot 7.
            return getTick(((TickCnt - n) % len + len) % len);
        }

        /// <summary>
        /// These fixed ranks return null once the rank is past TickBufLen.
        /// </summary>
        public TimeAndSalesTick LastTick1 { get { return LastTick(1); } }
        public TimeAndSalesTick LastTick2 { get { return LastTick(2); } }
        public TimeAndSalesTick LastTick3 { get { return LastTick(3); } }
        public TimeAndSalesTick LastTick4 { get { return LastTick(4); } }
        public TimeAndSalesTick LastTick5 { get { return LastTick(5); } }
        public TimeAndSalesTick LastTick6 { get { return LastTick(6); } }
        public TimeAndSalesTick LastTick7 { get { return LastTick(7); } }
        public TimeAndSalesTick LastTick8 { get { return LastTick(8); } }

        /// <summary>
        /// The ticks this data has that the older data of the same instrument did not have, the oldest first
        /// (all its ticks when there is no older data).
        /// </summary>
        public List<TimeAndSalesTick> NewTicksSinceLastUpdate(InstrumentData oldData)
        {
            // The list starts newest first. When there is no old data, or it belongs to another
            // ServerInum, every tick is returned, just reversed.
            List<TimeAndSalesTick> ticks = MasterTableTicks;
            if (oldData != null && oldData.ServerInum == ServerInum)
            {
                // If the old data has no ticks, lastOld stays at MinValue, so the time filter
                // below keeps every tick.
                DateTime lastOld = DateTime.MinValue;
                foreach (TimeAndSalesTick t in oldData.MasterTableTicks)
                    if (t.Time > lastOld)
                        lastOld = t.Time;
                // Floored at 0: if Tickstamp did not advance, or went backwards, newCount is 0 and
                // the result is empty.
                int newCount = Math.Max(0, Tickstamp - oldData.Tickstamp);
                // Uses >= so that new ticks sharing the old newest timestamp are kept. The count
                // cap then trims the old ones. For example, with old Tickstamp 10 and new 12, an
                // old newest time of 09:30:05, and ticks 09:30:07, 09:30:05, 09:30:05, 09:30:01:
                // the filter keeps the first three, and the cap keeps 09:30:07 and one 09:30:05.
                ticks = ticks.FindAll(t => t.Time >= lastOld);
                if (ticks.Count > newCount)
                    ticks = ticks.GetRange(0, newCount);
            }
            // This turns newest-first into oldest-first. It is safe because MasterTableTicks built
            // a fresh list.
            ticks.Reverse();
            return ticks;
        }

        /// <summary>The open (or close) of a session, minutes after midnight; NoNum when there is no such session.</summary>
        internal int SessionTime(int index, bool open)
        {
            // The index here is the raw slot, unlike the collapsed OpenCloseTimes list. An index
            // at or past MaxPeriods, or an empty slot, gives InstEnums.NoNum without shifting to
            // the next session.
            OpenCloseTime oc = index < MaxPeriods ? getOpenCloseTime(index) : null;
            if (oc == null || oc.IsEmpty)
                return InstEnums.NoNum;
            return open ? oc.Open : oc.Close;
        }

        /// <summary>
        /// These expose the protected bid and ask getters to the rest of the assembly.
        /// </summary>
        internal BidAsk StockBid(int index)
        {
            return getStockBid(index);
        }

        internal BidAsk StockAsk(int index)
        {
            return getStockAsk(index);
        }

        public override string ToString()
        {
            // Used for logs and debugging; it calls the abstract Symbol and ServerInum.
            return "InstrumentData[" + Symbol + ", inum " + ServerInum + "]";
        }
    }
}
