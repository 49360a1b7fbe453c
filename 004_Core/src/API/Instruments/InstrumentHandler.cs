using System;
using System.Collections.Generic;
using System.Reflection;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Logging;

namespace SelreVel.Core.API.Instruments
{
    /// <summary>
    /// A page's or a study's access to the core's instruments: finds the instrument of a symbol (looked up on the
    /// server when the core has none yet), watches instruments with the quote fields wanted, and tells its caller
    /// (on its dispatcher when it has one) when an instrument it found changes state or data.
    /// (Quote macros join this class with QMacroBuilder.)
    /// </summary>
    public partial class InstrumentHandler : IAspenDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly CoreMain coreMain;
        private readonly InstEventHandler instEventHandler;
        private readonly Dispatcher objectToNotify;
        /// <summary>
        /// The lock on followed also guards flexRealTime.
        /// </summary>
        private readonly HashSet<BaseInst> followed = new HashSet<BaseInst>();
        private readonly HashSet<BaseInst> flexRealTime = new HashSet<BaseInst>();
        private bool isDisposed;

        public InstrumentHandler(InstEventHandler instEventHandler, Dispatcher objectToNotify)
            : this(UberMgr.Instance.CoreMain, instEventHandler, objectToNotify)
        {
        }

        public InstrumentHandler(CoreMain coreMain, InstEventHandler instEventHandler, Dispatcher objectToNotify)
        {
            this.coreMain = coreMain;
            this.instEventHandler = instEventHandler;
            this.objectToNotify = objectToNotify;
            coreMain.MyCacheMsgHandler.RegisterInstrumentHandler(this);
        }

        /// <summary>The instrument of the symbol; null for an empty symbol.</summary>
        public IInstrument FindInstrument(string symbol)
        {
            // After Dispose this also returns null.
            if (string.IsNullOrWhiteSpace(symbol) || isDisposed)
                return null;
            // The symbol is trimmed, so "  ABC " and "ABC" find the same instrument.
            Instrument inst = coreMain.MyCacheMsgHandler.FindOrLookUpInstrument(symbol.Trim());
            // OnInstChanged only passes on events for instruments in this set.
            lock (followed) followed.Add(inst);
            return inst;
        }

        /// <summary>Whether the instrument's contract asks for the flex (extended) real-time updates.</summary>
        public void SetFlexRealTime(IInstrument inst, bool flex)
        {
            BaseInst baseInst = inst as BaseInst;
            if (baseInst == null)
                return;
            lock (followed)
            {
                if (flex)
                    flexRealTime.Add(baseInst);
                else
                    flexRealTime.Remove(baseInst);
            }
        }

        internal bool IsFlexRealTime(BaseInst inst)
        {
            // Uses the followed lock, which covers both sets.
            lock (followed) return flexRealTime.Contains(inst);
        }

        /// <summary>
        /// Watches the instruments with the quote fields given for each: the fields are the ones their updates
        /// bring; originalRealTime asks for the original real-time updates (else only the flex ones).
        /// </summary>
        public void StartWatching(IDictionary<IInstrument, IQuoteField[]> instruments, bool originalRealTime)
        {
            foreach (KeyValuePair<IInstrument, IQuoteField[]> entry in instruments)
            {
                BaseInst inst = entry.Key as BaseInst;
                if (inst == null)
                    continue;
                List<InstField> fields = new List<InstField>();
                // Keeps only InstField entries, each once. A null array watches with no fields.
                if (entry.Value != null)
                    foreach (IQuoteField f in entry.Value)
                        if (f is InstField && !fields.Contains((InstField)f))
                            fields.Add((InstField)f);
                inst.SetCurrentWatch(fields);
                // The instrument is followed before watching starts, so changes it raises from
                // then on are passed on.
                lock (followed) followed.Add(inst);
                inst.StartWatching();
                // The flex flag comes from SetFlexRealTime and must be set before this call to
                // take effect.
                coreMain.MyCacheMsgHandler.WatchInstrument(inst, originalRealTime, IsFlexRealTime(inst));
            }
        }

        public void EndWatching(IInstrument inst)
        {
            BaseInst baseInst = inst as BaseInst;
            if (baseInst == null)
                return;
            lock (followed)
            {
                // Removing it from both sets stops its later changes from reaching the caller.
                followed.Remove(baseInst);
                flexRealTime.Remove(baseInst);
            }
            baseInst.ClearCurrentWatch();
            baseInst.StillWatching = false;
        }

        public void EndWatching(IList<IInstrument> insts)
        {
            foreach (IInstrument inst in insts)
                EndWatching(inst);
        }

        /// <summary>The current values of the instrument's quote fields asked for (null when it has no data yet).</summary>
        public InstFieldUpdate[] GetRequiredFieldUpdate(IInstrument inst, IQuoteField[] fields)
        {
            BaseInst baseInst = inst as BaseInst;
            if (baseInst == null || baseInst.InstData == null || fields == null)
                return null;
            List<InstFieldUpdate> updates = new List<InstFieldUpdate>();
            foreach (IQuoteField f in fields)
            {
                InstField field = f as InstField;
                // Time-and-sales ticks are never returned here. A field whose value throws is
                // logged and left out, and the others are still returned.
                if (field == null || field.Id == InstField.TIMEANDSALESTICKS.Id)
                    continue;
                try
                {
                    InstFieldUpdate update = new InstFieldUpdate(field, baseInst.GetUpdateField(field));
                    update.Symbol = baseInst.Symbol;
                    updates.Add(update);
                }
                catch (Exception e)
                {
                    log.Warn("No value of " + field + " for " + baseInst.Symbol + ": " + e.Message);
                }
            }
            return updates.ToArray();
        }

        /// <summary>The core tells of an instrument's change: passed on when this handler found the instrument.</summary>
        internal void OnInstChanged(BaseInst inst, InstEventArgs.ChangedVals what, string message)
        {
            if (isDisposed || instEventHandler == null)
                return;
            lock (followed)
                if (!followed.Contains(inst))
                    return;
            // Field values are gathered only for data changes. Every other change carries an empty
            // array, never null.
            InstFieldUpdate[] changed = what == InstEventArgs.ChangedVals.INST_DATA ? GetRequiredFieldUpdate(inst, inst.GetCurrentlyWatch()) : null;
            InstEventArgs args = new InstEventArgs(inst, what, inst.State, message, changed ?? new InstFieldUpdate[0]);
            // With no dispatcher the handler runs on the thread that raised the change. Otherwise
            // BeginInvoke queues it without waiting.
            if (objectToNotify == null)
                instEventHandler(this, args);
            else
                objectToNotify.BeginInvoke(instEventHandler, this, args);
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public void Dispose()
        {
            // A second call does nothing. The flag is set first, so OnInstChanged stops passing
            // events before the sets are cleared.
            if (isDisposed)
                return;
            isDisposed = true;
            coreMain.MyCacheMsgHandler.DeregisterInstrumentHandler(this);
            lock (followed)
            {
                followed.Clear();
                flexRealTime.Clear();
            }
        }
    }
}
