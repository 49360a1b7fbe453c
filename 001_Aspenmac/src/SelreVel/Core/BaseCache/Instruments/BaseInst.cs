/*
 * Holds one instrument's lookup state and its latest InstrumentData and FundamentalData snapshots,
 * and turns incoming snapshots into field-change events for the fields a client watches.
 * ApplyInstUpdate and ApplyFundamentalUpdate swap in the new snapshot, then compare old and new
 * values of each watched field into a BitArray indexed by InstField.Id. NotifyChangedInstFields
 * masks those bits with the watch list, converts each remaining field with GetUpdateField (or
 * builds a tick string for time and sales), and raises _eOnNotifyFieldChange. The watch array,
 * currentlyWatchedInstFields, is shared by all these steps and is replaced as a whole rather than
 * edited, so readers copy it to a local first. State setters take lock(this); the update and watch
 * methods do not.
 */
namespace SelreVel.Core.BaseCache.Instruments
{
	using SelreVel.Core.API.Instruments;
	using SelreVel.Core.BaseCache.Instruments.Legacy;
	using SelreVel.Core.API.Price;

	using SelreVel.Core.API.TimeServices;
	using SelreVel.Core.API.Util;

    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Text;
    using System.Threading;
    using System.Globalization;
    using SelreVel.Core.API.BarCaches;
    using SelreVel.Core.API.Exchange;
    using System.Linq;
    public abstract partial class BaseInst : IInstrument
	{
		/// <summary>
		/// Set by SetPending and SetNotFound; LookupSymbol returns it and GetUpdateField reports it
		/// for LSYMBOL.
		/// </summary>
		volatile protected String lookupSymbol = String.Empty;
		/// <summary>
		/// SetNotFound overwrites this only with a non-empty description, so an empty or null
		/// description keeps the previous reason.
		/// </summary>
		volatile protected String notFoundReason = String.Empty;

		/// <summary>
		/// Shared by every instance; Interlocked.Increment returns the incremented value, so the
		/// first instance built gets id 2, the next 3.
		/// </summary>
		private static int NextInstId = 1;

		/// <summary>
		/// Replaced as a whole by SetInstrumentData and ApplyInstUpdate; volatile so other threads
		/// reading InstData see the latest reference.
		/// </summary>
		volatile protected InstrumentData instData;
		volatile protected FundamentalData fundData;
        private List<IBarCacheWatcher> barCacheWatchers = null;

        /// <summary>
        /// Set true by SetCurrentWatch when a watch list is first installed; read and written
        /// through StillWatching.
        /// </summary>
        private bool stillWatching = false;
        /// <summary>
        /// Refreshed with DateTime.UtcNow by SetWatching and SetStaleData, and exposed as
        /// LastAccessTime.
        /// </summary>
        private DateTime lastAccessTime = DateTime.Now;

        /// <summary>
        /// Latched true by CheckWatchingFundamentals once any watched field is a fundamental field;
        /// after that the scan is skipped.
        /// </summary>
        protected bool watchingFundamentals = false;

		/// <summary>
		/// Only its Count is read here, through NumInstFieldWatchers.
		/// </summary>
		private List<IInstrumentWatcher> instFieldWatchers = new List<IInstrumentWatcher>();

		/// <summary>
		/// Assigned once in the constructor from NextInstId and exposed through Id.
		/// </summary>
		private int id;

        /// <summary>
        /// Declaration order fixes the underlying values, TIME_AND_SALES = 0 through X_MINUTE = 6.
        /// </summary>
        public enum PrimitiveBarWidth
        {
            //indexed in order shortest BARWIDTH
            TIME_AND_SALES, ZERO_MINUTE, ONE_MINUTE, INTRADAY, DAILY,
            MAX_PBW, X_MINUTE
        };

		public abstract String Symbol // override only symbol and description!!!!
		{
			get;
		}

        public abstract String Description  // override only symbol and description!!!!
		{
			get;
		}

		/// <summary>
		/// Written only through SetState; volatile so State reads the latest value without taking
		/// the lock.
		/// </summary>
		volatile protected InstState instState;

		public delegate void OnFieldChanged(InstFieldUpdate [] fieldUpdate);
		/// <summary>
		/// Raised by ProcessFieldChange with one batch of updates per notification.
		/// </summary>
		public event OnFieldChanged _eOnNotifyFieldChange;

		/// <summary>
		/// Null means nothing is watched, and updates then produce no notifications. The array is
		/// always replaced with a new one, never edited in place, so a local copy taken by a reader
		/// stays consistent.
		/// </summary>
		protected InstField [] currentlyWatchedInstFields = null;

		/// <summary>
		/// Interlocked gives distinct ids even when instruments are built on several threads; every
		/// instance starts in the PENDING state.
		/// </summary>
		protected BaseInst(String lookupSymbol)
		{
			id = Interlocked.Increment(ref NextInstId);						
			SetPending(lookupSymbol);
		}


		/// <summary>
		/// Takes lock(this) so the symbol and state change together as seen by other setters.
		/// </summary>
		internal virtual void SetPending(String lookupSymbol)
		{
			lock (this)
			{
				this.lookupSymbol = lookupSymbol;
				SetState(InstState.PENDING, null);
			}
		}

		/// <summary>
		/// Rechecks the watch list on FOUND so watchingFundamentals reflects fields watched before
		/// the lookup finished.
		/// </summary>
		internal virtual void SetFound(int serverInum)
		{
			lock (this)
			{
				SetState(InstState.FOUND, null);
				CheckWatchingFundamentals();
			}
		}

		/// <summary>
		/// Besides the state change, records the current UTC time as the last access.
		/// </summary>
		internal virtual void SetWatching()
		{
			lock (this)
			{
				SetState(InstState.WATCHING, null);
                lastAccessTime = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Called under the lock from SetFound; reads the watch array once into a local and stops
		/// at the first fundamental field.
		/// </summary>
		private void CheckWatchingFundamentals()
		{
			if (watchingFundamentals) return;
			InstField [] watched = currentlyWatchedInstFields;
			if (watched == null) return;
			foreach (InstField f in watched)
			{
				if (f.IsFundamentalField)
				{
					watchingFundamentals = true;
					return;
				}
			}
		}

		/// <summary>
		/// Not locked itself; callers in this class hold lock(this) around it.
		/// </summary>
		internal void SetState(InstState state, String message)
		{
			if (instState != state)
			{
				instState = state;
			}
		}

		/// <summary>
		/// Like SetWatching, also refreshes lastAccessTime.
		/// </summary>
		internal virtual void SetStaleData(String message)
		{
			lock (this)
			{
				SetState(InstState.STALE_DATA, message);
                lastAccessTime = DateTime.UtcNow;
			}
		}

        internal DateTime LastAccessTime
        {
            get { return lastAccessTime; }
        }

		internal virtual bool StillWatching
		{
			get { return stillWatching; }
			set { stillWatching = value; }
		}

		/// <summary>
		/// Stores the symbol even on failure, so LookupSymbol reports what was searched for.
		/// </summary>
		internal virtual void SetNotFound(String lookupSymbol, String description)
		{
			lock (this)
			{
				if ((description != null) && (description.Length > 0))
					notFoundReason = description;

				this.lookupSymbol = lookupSymbol;
				SetState(InstState.NOT_FOUND, description);
			}
		}

		public int Id
		{
			get { return id; }
		}

		public virtual string LookupSymbol
		{
			get
			{
				return lookupSymbol;
			}
		}

		public InstState State
		{
			get
			{
				return instState;
			}
		}

		public String NotFoundReason
		{
			get
			{
				return notFoundReason;
			}
		}

		public virtual InstrumentData InstData
		{
			get { return instData; }
		}

		internal virtual FundamentalData FundData
		{
			get { return fundData; }
		}

		/// <summary>
		/// Returns the array held in the field, not a copy; null when nothing is watched.
		/// </summary>
		public InstField[] GetCurrentlyWatch()
		{
			return currentlyWatchedInstFields;
		}

		public void ClearCurrentWatch()
		{
			currentlyWatchedInstFields = null;
		}

		/// <summary>
		/// With nothing watched, copies fieldList into a new array and marks the instrument as
		/// still watching. Otherwise merges: each current field not in fieldList is appended to the
		/// caller's list, which is then used as the new array. Example: watched [A, B] and
		/// fieldList [B, C] leave fieldList as [B, C, A] and the watch array the same.
		/// </summary>
		public void SetCurrentWatch(List<InstField> fieldList)
		{
			if (currentlyWatchedInstFields == null)
			{
				InstField[] instrumentField = new InstField[fieldList.Count];
				for (int i = 0; i < instrumentField.Length; i++)
					instrumentField[i] = fieldList[i];

				currentlyWatchedInstFields = instrumentField;
				//watching				
				stillWatching = true;
			}
			else
			{
				// This branch adds to the caller's fieldList in place and does not touch
				// stillWatching.
				for (int i = 0; i < currentlyWatchedInstFields.Length; i++)
				{
					if (!fieldList.Contains(currentlyWatchedInstFields[i]))
						fieldList.Add(currentlyWatchedInstFields[i]);
				}
				currentlyWatchedInstFields = fieldList.ToArray();
			}
		}

		/// <summary>
		/// Rebuilds the watch array without the listed fields. Example: watched [A, B, C] and a
		/// list [B, D] give [A, C]; D is ignored. An empty list returns at once.
		/// </summary>
		public void RemoveCurrentWatch(List<InstField> fieldList)
		{
			if (fieldList != null && fieldList.Count == 0) return;

			if (currentlyWatchedInstFields == null) return;

			// Works on a copy so the new array is installed in one assignment.
			List<InstField> tempInstrumentField = new List<InstField>();
			for (int i = 0; i < currentlyWatchedInstFields.Length; i++)
				tempInstrumentField.Add(currentlyWatchedInstFields[i]);

			for (int i = 0; i < fieldList.Count; i++)
			{
				if (tempInstrumentField.Contains(fieldList[i]))
					tempInstrumentField.Remove(fieldList[i]);
			}
			// Removing every field leaves an empty array, not null, so watching still counts as
			// active for the update methods.
			currentlyWatchedInstFields = tempInstrumentField.ToArray();
		}

		internal int NumInstFieldWatchers
		{
			get { return instFieldWatchers.Count; }
		}

		/// <summary>
		/// Replaces the snapshot without comparing or notifying; ApplyInstUpdate reads the previous
		/// snapshot, so this sets the starting data.
		/// </summary>
		internal void SetInstrumentData(InstrumentData data)
		{
			instData = data;
		}
        /// <summary>
        /// Static, so computed once per type as the local date at initialization; passed to
        /// TimeFieldFactory as the reference day.
        /// </summary>
        private static DateTime dtAnyDay = DateTime.Now.Date;
		/// <summary>
		/// Swaps in the new snapshot, compares against the old one when fields are watched, then
		/// hands the old snapshot's legacy raw bytes back to the shared byte array set. Recycling
		/// comes after the comparison, which still reads oldData. Returns true in every path.
		/// </summary>
		internal bool ApplyInstUpdate(InstrumentData newData, bool transitionedToReal, bool fullUpdate)
		{
			InstrumentData oldData = InstData;
			instData = newData;
            if (currentlyWatchedInstFields != null)
            {
                CalcChangedInstFields(oldData, newData, true);
            }

			LegacyInstrument.myByteArraySet.recycleByteArray(oldData.LegacyContractRawBytes);
			return true;

		}

		/// <summary>
		/// With NextCycleCount, counts run 0 through 65535 and wrap.
		/// </summary>
		private const int MAX_CYCLE_COUNT = 65535;

		/// <summary>
		/// Example: 65534 gives 65535, and 65535 gives 65536, which exceeds the maximum and wraps
		/// to 0.
		/// </summary>
		private int NextCycleCount(int oldCycleCount)
		{
			oldCycleCount++;
			if (oldCycleCount > MAX_CYCLE_COUNT)
			{
				oldCycleCount = 0;
			}
			return oldCycleCount;
		}

		/// <summary>
		/// Marks each watched InstData field as changed or not, sets the time and sales bit from
		/// the new ticks, and passes the bits on to NotifyChangedInstFields.
		/// </summary>
		private void CalcChangedInstFields(InstrumentData oldData,
			InstrumentData newData, bool lastChanged)
		{
			var fields = InstField.AllFields.OrderBy(x => x.Id).ToList();
			InstField[] watched = currentlyWatchedInstFields;
			if (watched == null) return;

			// One bit per InstField.Id, so every Id must be below InstFieldCount.
			BitArray changedFields = new BitArray(InstField.InstFieldCount);
			foreach (InstField instField in watched)
			{
				if (instField.IsInstDataField)
				{
					bool changed = false;
					// A zero ServerInum on the old snapshot marks every watched InstData field as
					// changed.
					if (oldData.ServerInum == 0)  // first time
					{
						changed = true;
					}
					else
					{
						Object oldFieldValue = instField.GetFieldFromInstrumentData(oldData);
						Object newFieldValue = instField.GetFieldFromInstrumentData(newData);

						// Two nulls count as unchanged; a null on one side only, or values that
						// differ by Equals, count as changed.
						if (oldFieldValue != null || newFieldValue != null)
						{
							changed |= oldFieldValue == null ||
							!oldFieldValue.Equals(newFieldValue);
						}
					}
					changedFields[instField.Id] = changed;
				}
            }

            //NCII-1871 - Time and Sales 2.0 - Investor			
			List<TimeAndSalesTick> ticks = newData.NewTicksSinceLastUpdate(oldData);
			// Cleared first and set only if a new tick's trimmed bate text is exactly "t";
			// notification later masks it out unless the field is watched.
			changedFields[InstField.TIMEANDSALESTICKS.Id] = false;
			if (ticks != null && ticks.Count > 0)
			{
				for (int i = 0; i < ticks.Count; i++)
				{ 
					if (ticks[i].FormatBate().Trim() == "t")
					{
						changedFields[InstField.TIMEANDSALESTICKS.Id] = true;
						
					}
				}
			}

			// Only the instrument snapshots are passed; the fundamental arguments are null.
			NotifyChangedInstFields(changedFields, newData.Symbol, oldData, newData, null, null);
		}

		/// <summary>
		/// Flat status dependent on the field -- not just on FOUND_NO_UPDATES
		/// </summary>
		protected bool checkFlat(InstField instField)
		{
			// True for the last trade, trend, bate, last time, the eight last-tick price, volume
			// and time slots, and last exchange; false for every other field.
			switch (instField.InstFieldVal)
			{
				case InstField.Vals.LAST:
				case InstField.Vals.TREND:
				case InstField.Vals.BATE:
				case InstField.Vals.LAST_TIME:
				case InstField.Vals.LAST_PRICE1:
				case InstField.Vals.LAST_PRICE2:
				case InstField.Vals.LAST_PRICE3:
				case InstField.Vals.LAST_PRICE4:
				case InstField.Vals.LAST_PRICE5:
				case InstField.Vals.LAST_PRICE6:
				case InstField.Vals.LAST_PRICE7:
				case InstField.Vals.LAST_PRICE8:
				case InstField.Vals.LAST_TICKVOL:
				case InstField.Vals.LAST_TICKVOL1:
				case InstField.Vals.LAST_TICKVOL2:
				case InstField.Vals.LAST_TICKVOL3:
				case InstField.Vals.LAST_TICKVOL4:
				case InstField.Vals.LAST_TICKVOL5:
				case InstField.Vals.LAST_TICKVOL6:
				case InstField.Vals.LAST_TICKVOL7:
				case InstField.Vals.LAST_TICKVOL8:
				case InstField.Vals.LAST_TICKTIME1:
				case InstField.Vals.LAST_TICKTIME2:
				case InstField.Vals.LAST_TICKTIME3:
				case InstField.Vals.LAST_TICKTIME4:
				case InstField.Vals.LAST_TICKTIME5:
				case InstField.Vals.LAST_TICKTIME6:
				case InstField.Vals.LAST_TICKTIME7:
				case InstField.Vals.LAST_TICKTIME8:
				case InstField.Vals.LAST_EXCH:
					return true;
				default:
					return false;
			}
		}

		internal void SetFundamentalData(FundamentalData data)
		{
			fundData = data;
		}

		/// <summary>
		/// Fundamental counterpart of ApplyInstUpdate.
		/// </summary>
		internal void ApplyFundamentalUpdate(FundamentalData newData)
		{
			FundamentalData oldData = fundData;
			InstField [] watched = currentlyWatchedInstFields;

            // With no watch list, returns before storing, so fundData keeps its old value.
            if (watched == null) return;

			// On the first snapshot every watched field is flagged, including non-fundamental
			// ones; NotifyChangedInstFields then reports their current values.
			if (fundData == null)
			{
				fundData = newData;

				BitArray changeList = new BitArray(InstField.InstFieldCount);
				foreach (InstField field in watched)
				{
					changeList[field.Id] = true;
				}

				NotifyChangedInstFields(changeList, newData.Symbol, null, null, oldData, newData);

				return;
			}

			// Later snapshots go through the per-field comparison.
			fundData = newData;
			CalcChangedFundamentalFields(oldData, fundData);
		}

		/// <summary>
		/// Same comparison rules as CalcChangedInstFields, applied only to fundamental fields.
		/// </summary>
		private void CalcChangedFundamentalFields(FundamentalData oldData, FundamentalData newData)
		{
			InstField [] watched = currentlyWatchedInstFields;

            if (watched == null) return;


			BitArray changedFields = new BitArray(InstField.InstFieldCount);
			foreach (InstField instField in watched)
			{
				if (instField.IsFundamentalField)
				{
					bool changed = false;
					// A zero Inum on the old snapshot counts every watched fundamental field as
					// changed.
					if (oldData.Inum == 0)  // first time
					{
						changed = true;
					}
					else
					{
						Object oldFieldValue = instField.GetFieldFromFundamentalData(oldData);
						Object newFieldValue = instField.GetFieldFromFundamentalData(newData);

						if (oldFieldValue != null || newFieldValue != null)
						{
							changed |= oldFieldValue == null ||
							!oldFieldValue.Equals(newFieldValue);
						}
					}
					changedFields[instField.Id] = changed;
				}
			}
			NotifyChangedInstFields(changedFields, newData.Symbol, null, null, newData, oldData);
		}

		/// <summary>
		/// Masks the changed bits with the watched bits and builds one InstFieldUpdate per field
		/// left, tagged with symbol, then raises the event.
		/// </summary>
		protected void NotifyChangedInstFields(BitArray changedFields, String symbol,
			InstrumentData mtabOld, InstrumentData mtabNew, FundamentalData fundDataOld, FundamentalData fundDataNew)
		{
            IQuoteField[]  watchwatchedField = currentlyWatchedInstFields;
            // Rebuilt from the current watch array, so a field unwatched since the bits were
            // computed is dropped here.
            BitArray watchedFields = InstField.buildBitArray(watchwatchedField);
            if (watchedFields == null) return;

			// Clone keeps the caller's BitArray unchanged by the And.
			BitArray bits = (BitArray) changedFields.Clone();
            bits.And(watchedFields);
			
            InstField [] fields = InstField.getInstFields(bits);

			// No event is raised when no watched field changed.
			if (fields.Length == 0) return;

			InstFieldUpdate [] instFieldUpdateArray =
				new InstFieldUpdate[fields.Length];

			int i = 0;
			foreach (InstField instField in fields)
			{
               
                    // i advances only when an entry is written, so if the time and sales field
                    // finds no new ticks its slot stays null at the end of the array.
                    if (instField.Id != InstField.TIMEANDSALESTICKS.Id)                
                    {
                        BaseFieldUpdate fieldUpdate = GetUpdateField(instField);

                        instFieldUpdateArray[i] = new InstFieldUpdate(
                            instField, fieldUpdate);
                        instFieldUpdateArray[i++].Symbol = symbol;
                    }
                    else
                    {
                        // Builds entries of the form time,price,volume,bate,bate extension, joined
                        // by "|"; two ticks give "t1,p1,v1,b1,e1|t2,p2,v2,b2,e2".
                        StringBuilder sb = new StringBuilder();
                        BaseFieldUpdate fieldUpdate = null;
                        var scale = AspenScale.scaleFactory(InstData.Scale);
                        List<TimeAndSalesTick> ticks = mtabNew == null ? null : mtabNew.NewTicksSinceLastUpdate(mtabOld);
                        if (ticks != null && ticks.Count > 0)
                        {
                            for (int j = 0; j < ticks.Count; j++)
                            {
                                if (j > 0)
                                    sb.Append("|");

                                // The en-US culture and fixed pattern keep the time text the same
                                // whatever the machine's culture; prices use the instrument's
                                // current scale.
                                sb.Append(
                                String.Format("{0},{1},{2},{3},{4}",
                                           ticks[j].Time.ToString("yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US")),
                                           priceFactory(ticks[j].Price, scale).ToString(),
                                           ticks[j].FormatVolume(),
                                           ticks[j].FormatBate(),
                                           ticks[j].FormatBateEx()));
                            }
                            fieldUpdate = new StringField(sb.ToString());
                            instFieldUpdateArray[i] = new InstFieldUpdate(instField, fieldUpdate);
                            instFieldUpdateArray[i++].Symbol = symbol;
                        }
                    }                
			}

           
            // Called even when the array holds null slots.
            ProcessFieldChange(instFieldUpdateArray);
		}

        private void ProcessFieldChange(InstFieldUpdate[] fieldUpdateArray)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot cause a null invocation.
            OnFieldChanged handler = _eOnNotifyFieldChange;
            if (handler != null) handler(fieldUpdateArray);
        }

        /// <summary>
        /// Converts a field's raw value on this instrument to a typed update, chosen by the field's
        /// UpdateFieldType; any exception during conversion yields AspenPrice.Gap instead of
        /// propagating.
        /// </summary>
        public BaseFieldUpdate GetUpdateField(InstField field)
        {
            BaseFieldUpdate ret;
            try
            {
                // Option fields always report a gap.
                if (field.IsOptField)
                {
                    ret = AspenPrice.Gap;
                
                } 
                else
                { 
                  
                    switch (field.UpdateFieldType)
                    {
                        case BaseFieldUpdate.FieldType.ASPEN_PRICE:
                            int feedPrice = (int)field.GetFieldFromInstrument(this);
                            var scale = AspenScale.scaleFactory(InstData.Scale);
                            if (field.InstFieldVal == InstField.Vals.STRIKE)
                            {
                                scale = AspenScale.scaleFactory((InstEnums.ScaleFactors)InstData.StrikeScale);
                            }

                            // These two fields hold deltas from BidAskBase rather than full
                            // prices.
                            if (field.InstFieldVal == InstField.Vals.FUTURE_ASK5PRICE || field.InstFieldVal == InstField.Vals.FUTURE_BID5PRICE)
                            {
                                // The MaxBidAskDelta value maps to zero.
                                if (feedPrice == Instrument.MaxBidAskDelta)
                                {
                                    feedPrice = 0;
                                }
                                else if (InstData.BidAskBase > 1000000)
                                {
                                    // For large bases the delta is in whole units and is scaled to
                                    // feed digits. Example: base 2,000,000, NumDigits 2 and delta
                                    // 3 give 3 × 100 + 2,000,000 = 2,000,300.
                                    feedPrice = (int)((feedPrice) * Math.Pow(10, scale.NumDigits)) + InstData.BidAskBase;
                                }
                                else
                                {
                                    // Smaller bases take the delta as is: base 500 and delta 3
                                    // give 503.
                                    feedPrice += InstData.BidAskBase;
                                }
                            }

                            // priceFactory turns Instrument.NoNum into a gap.
                            ret = priceFactory(feedPrice, scale);
                            break;
                        case BaseFieldUpdate.FieldType.BATE:
                            ret = new BateField((AspenBate)field.GetFieldFromInstrument(this));
                            break;
                        case BaseFieldUpdate.FieldType.BOOLEAN:
                            ret = new BooleanField((bool)field.GetFieldFromInstrument(this));
                            break;
                        case BaseFieldUpdate.FieldType.DIRECTION:
                            if (field.InstFieldVal == InstField.Vals.TREND)
                            {
                                ret = ComputeTrend();
                            }
                            else
                            {
                                ret = new DirectionField((DirectionField.Direction)field.GetFieldFromInstrument(this));
                            }
                            break;
                        case BaseFieldUpdate.FieldType.DOUBLE:
                            ret = new DoubleField((float)field.GetFieldFromInstrument(this));
                            break;
                        case BaseFieldUpdate.FieldType.FULLTICK:
                            ret = ComputeFullTick(field);
                            break;
                        case BaseFieldUpdate.FieldType.INSTRUMENT_TYPE:
                            ret = new InstTypeField((InstrumentType)field.GetFieldFromInstrument(this));
                            break;
                        case BaseFieldUpdate.FieldType.INT:
                            // INST_TYPE under the INT type reports the numeric Type of the
                            // instrument type.
                            if (field.InstFieldVal == InstField.Vals.INST_TYPE)
                            {
                                ret = new IntField(((InstrumentType)field.GetFieldFromInstrument(this)).Type);
                            }
                            else if (field.GetFieldFromInstrument(this) == null)
                            {
                                ret = AspenPrice.Gap;
                            }
                            else
                            {
                                ret = new IntField((int)field.GetFieldFromInstrument(this));
                            }
                            break;
                        case BaseFieldUpdate.FieldType.MULTIPRICE:
                            ret = AspenPrice.Gap;
                            break;
                        case BaseFieldUpdate.FieldType.SCALE:
                            ret = AspenScale.scaleFactory((InstEnums.ScaleFactors)field.GetFieldFromInstrument(this));
                            break;
                        case BaseFieldUpdate.FieldType.STRING:
                            switch (field.InstFieldVal)
                            {
                                case InstField.Vals.SYMBOL:
                                    ret = new StringField(Symbol);
                                    break;
                                case InstField.Vals.LSYMBOL:
                                    ret = new StringField(lookupSymbol);
                                    break;
                                case InstField.Vals.DESCRIPTION:
                                    ret = new StringField(Description);
                                    break;
                                case InstField.Vals.MARKET_CENTER:
                                    ret = GetMarketCenter();
                                    break;
                                case InstField.Vals.CONDITION:
                                    // Condition zero means none and gives a gap; any other value
                                    // is shown as its single character.
                                    int condition = (int)field.GetFieldFromInstrument(this);
                                    if (condition == 0)
                                    {
                                        ret = StringField.Gap;
                                    }
                                    else
                                    {
                                        ret = new StringField(Char.ToString((char)condition));
                                    }
                                    break;
                                case InstField.Vals.BID_EXCH:
                                case InstField.Vals.ASK_EXCH:
                                case InstField.Vals.TRADE_EXCH:
                                case InstField.Vals.LAST_EXCH:
                                case InstField.Vals.BEST_BID_SOURCE:
                                case InstField.Vals.BEST_ASK_SOURCE:
                                    // These exchange fields hold a character code, shown as a
                                    // one-character string.
                                    int exchange = (int)field.GetFieldFromInstrument(this);
                                    ret = new StringField(Char.ToString((char)exchange));
                                    break;
                                case InstField.Vals.EXCHANGE:
                                    exchange = (int)field.GetFieldFromInstrument(this);
                                    // An unknown code gives text such as "Unknown 42" instead of a
                                    // name.
                                    var einfo = ExchangeCollection.Instance.GetExchangeInfo(exchange);
                                    if (einfo == null)
                                    {
                                        ret = new StringField("Unknown " + exchange.ToString());
                                        break;
                                    }
                                    ret = new StringField(einfo.Name);
                                    break;
                                case InstField.Vals.EXCHDESC:
                                    exchange = (int)field.GetFieldFromInstrument(this);
                                    einfo = ExchangeCollection.Instance.GetExchangeInfo(exchange);
                                    if (einfo == null)
                                    {
                                        ret = new StringField("Unknown " + exchange.ToString());
                                        break;
                                    }
                                    ret = new StringField(einfo.Description);
                                    break;
                                 default:
                                    ret = new StringField((String)field.GetFieldFromInstrument(this));
                                    break;
                            }
                            break;
                        case BaseFieldUpdate.FieldType.TIME:
                            if (IsTODField(field))
                            {
                                int minutes = (int)field.GetFieldFromInstrument(this);
                                switch (field.InstFieldVal)
                                {
                                    case InstField.Vals.OPEN_TIME:
                                    case InstField.Vals.OPEN_TIME1:
                                    case InstField.Vals.OPEN_TIME2:
                                    case InstField.Vals.OPEN_TIME3:
                                    case InstField.Vals.OPEN_TIME4:
                                    case InstField.Vals.CLOSE_TIME:
                                    case InstField.Vals.CLOSE_TIME1:
                                    case InstField.Vals.CLOSE_TIME2:
                                    case InstField.Vals.CLOSE_TIME3:
                                    case InstField.Vals.CLOSE_TIME4:
                                        // Negative open and close times wrap within the day: -60
                                        // minutes becomes 1440 - 60 = 1380.
                                        if (minutes < 0) minutes = 1440 + minutes;
                                        break;
                                }



                                // must be the local opening/closing time - use timezone
                                // associated with first session
                                AspenTimeZoneInfo tz = instData.OpenCloseTimes[0].TZInfo;
                                // IsTZAdjustField returns false for exactly the fields IsTODField
                                // accepts, so the adjust flag here is false.
                                ret = TimeField.TimeFieldFactory(minutes,
                                    tz, IsTZAdjustField(field), dtAnyDay);
                            }
                            else if (IsDateField(field))
                            {
                                DateTime date = (DateTime)field.GetFieldFromInstrument(this);
                                ret = new TimeField(date, true); // can do
                                                                 // this always because date and time even though
                                                                 // different fields
                                                                 // are actually the same object in consolidated format.
                            }
                            else
                            {
                                DateTime time = (DateTime)field.GetFieldFromInstrument(this);
                                // Times up to ten days old, or in the future, build the TimeField
                                // with false; older ones with true. Example: three days old gives
                                // false, eleven days gives true.
                                if ((DateTime.Now.Ticks - time.Ticks) <= 10 * TimeSpan.TicksPerDay)
                                {
                                    ret = new TimeField(time, false);
                                }
                                else
                                {
                                    ret = new TimeField(time, true);
                                }
                            }
                            break;
                        default:
                            ret = AspenPrice.Gap;
                            break;
                    }
                }
            } catch (Exception)
            {
                ret = AspenPrice.Gap;
            }
            return ret;
        }

        /// <summary>
        /// Fields held as minutes of the day rather than as a DateTime.
        /// </summary>
        private bool IsTODField(InstField field)
        {
            switch (field.InstFieldVal)
            {
                case InstField.Vals.BID_TOD:
                case InstField.Vals.BID_TOD2:
                case InstField.Vals.BID_TOD3:
                case InstField.Vals.BID_TOD4:
                case InstField.Vals.BID_TOD5:
                case InstField.Vals.BID_TOD6:
                case InstField.Vals.BID_TOD7:
                case InstField.Vals.ASK_TOD:
                case InstField.Vals.ASK_TOD2:
                case InstField.Vals.ASK_TOD3:
                case InstField.Vals.ASK_TOD4:
                case InstField.Vals.ASK_TOD5:
                case InstField.Vals.ASK_TOD6:
                case InstField.Vals.ASK_TOD7:
                case InstField.Vals.TRADE_TOD:
                case InstField.Vals.BEST_BID_TIME:
                case InstField.Vals.BEST_ASK_TIME:
                case InstField.Vals.OPEN_TIME:
                case InstField.Vals.OPEN_TIME1:
                case InstField.Vals.OPEN_TIME2:
                case InstField.Vals.OPEN_TIME3:
                case InstField.Vals.OPEN_TIME4:
                case InstField.Vals.CLOSE_TIME:
                case InstField.Vals.CLOSE_TIME1:
                case InstField.Vals.CLOSE_TIME2:
                case InstField.Vals.CLOSE_TIME3:
                case InstField.Vals.CLOSE_TIME4:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The exact inverse of IsTODField: false for every time-of-day field, true for all others.
        /// </summary>
        private bool IsTZAdjustField(InstField field)
        {
            switch (field.InstFieldVal)
            {
                case InstField.Vals.BID_TOD:
                case InstField.Vals.BID_TOD2:
                case InstField.Vals.BID_TOD3:
                case InstField.Vals.BID_TOD4:
                case InstField.Vals.BID_TOD5:
                case InstField.Vals.BID_TOD6:
                case InstField.Vals.BID_TOD7:
                case InstField.Vals.ASK_TOD:
                case InstField.Vals.ASK_TOD2:
                case InstField.Vals.ASK_TOD3:
                case InstField.Vals.ASK_TOD4:
                case InstField.Vals.ASK_TOD5:
                case InstField.Vals.ASK_TOD6:
                case InstField.Vals.ASK_TOD7:
                case InstField.Vals.TRADE_TOD:
                case InstField.Vals.BEST_BID_TIME:
                case InstField.Vals.BEST_ASK_TIME:
                case InstField.Vals.OPEN_TIME:
                case InstField.Vals.OPEN_TIME1:
                case InstField.Vals.OPEN_TIME2:
                case InstField.Vals.OPEN_TIME3:
                case InstField.Vals.OPEN_TIME4:
                case InstField.Vals.CLOSE_TIME:
                case InstField.Vals.CLOSE_TIME1:
                case InstField.Vals.CLOSE_TIME2:
                case InstField.Vals.CLOSE_TIME3:
                case InstField.Vals.CLOSE_TIME4:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Public and static so date fields can be recognized without an instance.
        /// </summary>
        public static bool IsDateField(InstField field)
        {
            switch (field.InstFieldVal)
            {
                case InstField.Vals.EXPIRE:
                case InstField.Vals.UPDOC:
                case InstField.Vals.TRADE_DATE:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Renders the market center code as a one-character string.
        /// </summary>
        private StringField GetMarketCenter()
        {
            return new StringField(new string((char)InstData.MarketCenter, 1));
         }

        /// <summary>
        /// Pairs a last-trade price with its bate and size: LAST uses the main last fields and
        /// LAST_PRICE1 to LAST_PRICE8 the matching tick slot.
        /// </summary>
        private FullTick ComputeFullTick(InstField field)
        {
            AspenScale scale = AspenScale.scaleFactory(InstData.Scale);
            switch (field.InstFieldVal)
            {
                case InstField.Vals.LAST:
                    return new FullTick(priceFactory(instData.Last, scale),
                        instData.Bate, instData.LastSize);
                case InstField.Vals.LAST_PRICE1:
                    return new FullTick(priceFactory(instData.LastTick1.Price, scale),
                        instData.LastTick1.Bate, instData.LastTick1.Size);
                case InstField.Vals.LAST_PRICE2:
                    return new FullTick(priceFactory(instData.LastTick2.Price, scale),
                        instData.LastTick2.Bate, instData.LastTick2.Size);
                case InstField.Vals.LAST_PRICE3:
                    return new FullTick(priceFactory(instData.LastTick3.Price, scale),
                        instData.LastTick3.Bate, instData.LastTick3.Size);
                case InstField.Vals.LAST_PRICE4:
                    return new FullTick(priceFactory(instData.LastTick4.Price, scale),
                        instData.LastTick4.Bate, instData.LastTick4.Size);
                case InstField.Vals.LAST_PRICE5:
                    return new FullTick(priceFactory(instData.LastTick5.Price, scale),
                        instData.LastTick5.Bate, instData.LastTick5.Size);
                case InstField.Vals.LAST_PRICE6:
                    return new FullTick(priceFactory(instData.LastTick6.Price, scale),
                        instData.LastTick6.Bate, instData.LastTick6.Size);
                case InstField.Vals.LAST_PRICE7:
                    return new FullTick(priceFactory(instData.LastTick7.Price, scale),
                        instData.LastTick7.Bate, instData.LastTick7.Size);
                case InstField.Vals.LAST_PRICE8:
                    return new FullTick(priceFactory(instData.LastTick8.Price, scale),
                        instData.LastTick8.Bate, instData.LastTick8.Size);
                default:
                    // Any other field gets a gap price, the last-trade bate and size zero.
                    return new FullTick(AspenPrice.Gap, AspenBate.LastBate, 0);
            }
        }

        /// <summary>
        /// Instrument.NoNum means no value and becomes AspenPrice.Gap; any other number is scaled
        /// into a price.
        /// </summary>
        private AspenPrice priceFactory(int feedPrice, AspenScale scale)
        {
            var price = AspenPrice.Gap;
            if (feedPrice != Instrument.NoNum)
            {
                price = new AspenPrice(feedPrice, scale);
            }
            return price;
        }
		
		/// <summary>
		/// Text form of priceFactory: a newline string for NoNum, int.MinValue or a price whose
		/// feed value is NoNum, otherwise the price's text.
		/// </summary>
		public string priceFactory2(int feedPrice, AspenScale scale)
		{
			AspenPrice price = AspenPrice.Gap;
			if (feedPrice != Instrument.NoNum)
			{
				price = new AspenPrice(feedPrice, scale);
			}
			if (feedPrice == int.MinValue || ReferenceEquals(price, AspenPrice.Gap) || price.FeedPrice == Instrument.NoNum)
			{
				return "\n";
			}
			return price.ToString();
		}

        /// <summary>
        /// Looks at up to eight qualifying ticks from the start of MasterTableTicks and reports
        /// their directions; none gives DirectionField.Gap.
        /// </summary>
        private DirectionField ComputeTrend()
        {
            List<TimeAndSalesTick> ticks = this.InstData.MasterTableTicks;
            List<DirectionField.Direction> directions = new List<DirectionField.Direction>();
            int count = 0;
            for (int i = 0; i < ticks.Count; i++)
            {
                AspenBate bate = ticks[i].Bate;
                // Ask and bid ticks count only when TradeRules allows them as trades, trades
                // always count, and settles count unless filtered. Example: with neither BIDTRD
                // nor MIDTRD set, ticks [trade, bid, trade] give two directions.
                if (((bate.MyBateCode == AspenBate.BateCode.ASK) &&
                    ((InstData.TradeRules & (InstEnums.TradeRules.MIDTRD | InstEnums.TradeRules.ASKTRD)) != 0)) ||
                    ((bate.MyBateCode == AspenBate.BateCode.BID) &&
                    ((InstData.TradeRules & (InstEnums.TradeRules.BIDTRD | InstEnums.TradeRules.MIDTRD)) != 0)) ||
                    (bate.MyBateCode == AspenBate.BateCode.TRADE) ||
                    ((bate.MyBateCode == AspenBate.BateCode.SETTLE) && !bate.IsFiltered))
                {
                    // UPTICK is tested first, so a tick flagged both ways counts as UP; one with
                    // neither flag counts as FLAT.
                    if ((bate.MyBateExtension & AspenBate.BateExtension.UPTICK) != 0)
                    {
                        directions.Add(DirectionField.Direction.UP);
                    }
                    else if ((bate.MyBateExtension & AspenBate.BateExtension.DNTICK) != 0)
                    {
                        directions.Add(DirectionField.Direction.DOWN);
                    }
                    else
                    {
                        directions.Add(DirectionField.Direction.FLAT);
                    }
                    // Stops after the eighth qualifying tick.
                    if (++count == 8) break;

                }
            }
            if (directions.Count == 0) return DirectionField.Gap;
            return new DirectionField(directions.ToArray());
        }
	}
}
