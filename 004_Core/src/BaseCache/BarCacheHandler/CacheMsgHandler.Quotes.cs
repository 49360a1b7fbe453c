using System;
using System.Collections.Generic;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.Instruments.Legacy;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapNotice;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.Msg.FlexNetNotice;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
    /// <summary>
    /// The quote side of the cache handler: quote macros expanded by the server (QMacrosRqst answered by
    /// QMacroResp segments, put together by a QMacroBuilder) and the flex real-time updates of the instruments.
    /// </summary>
    internal partial class CacheMsgHandler
    {
        /// <summary>The macro a request asks for and the builder of its answer.</summary>
        private class QMacroBatch
        {
            internal QMacro Macro;
            internal QMacroBuilder Builder;
        }

        private readonly QMacroCollection qMacros = new QMacroCollection();
        // by request, as the bar batches
        private readonly Dictionary<QMacrosRqst, QMacroBatch> qMacroBatches =
            new Dictionary<QMacrosRqst, QMacroBatch>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// The core's quote macro of a symbol; a new one (or a known one when forced) is asked of the server,
        /// its handlers told when it is expanded or not found.
        /// </summary>
        internal QMacro FindOrLookUpQMacro(string symbol, bool force)
        {
            QMacro qMacro;
            lock (qMacros)
            {
                qMacro = qMacros.FindSymbol(symbol);
                if (qMacro != null && !force)
                    return qMacro;
                if (qMacro == null)
                {
                    qMacro = new QMacro(symbol);
                    qMacros.Update(qMacro);
                }
                if (!coreMain.Connected || qMacro.RqstOutstanding)
                    return qMacro;
                qMacro.RqstOutstanding = true;
                qMacro.SetPending();
            }
            QMacrosRqst rqst = new QMacrosRqst(symbol.ToUpper());
            QMacroBatch batch = new QMacroBatch();
            batch.Macro = qMacro;
            batch.Builder = new QMacroBuilder(rqst.OptList);
            lock (qMacroBatches) qMacroBatches[rqst] = batch;
            coreMain.MsgSender.SendMsgToServer(rqst);
            return qMacro;
        }

        private void OnQMacroResp(QMacrosRqst rqst, QMacroResp resp)
        {
            QMacroBatch batch;
            lock (qMacroBatches)
                if (!qMacroBatches.TryGetValue(rqst, out batch))
                    return;
            QMacro qMacro = batch.Macro;
            if (!resp.wasSuccessful())
            {
                lock (qMacroBatches) qMacroBatches.Remove(rqst);
                qMacro.RqstOutstanding = false;
                qMacro.SetNotFound();
                NotifyQMacroChanged(qMacro, "Quote macro " + rqst.MacroSymbol + " not found (" + resp.ServiceRetCode + ")");
                return;
            }
            if (!batch.Builder.AddData(resp))
                return;
            lock (qMacroBatches) qMacroBatches.Remove(rqst);
            List<IInstrument> sorted = new List<IInstrument>();
            foreach (string symbol in batch.Builder.GetSymbolList())
                if (symbol.Length > 0)
                    sorted.Add(FindOrLookUpInstrument(symbol));
            qMacro.RqstOutstanding = false;
            qMacro.SetReady(sorted);
            NotifyQMacroChanged(qMacro, null);
        }

        private void NotifyQMacroChanged(QMacro qMacro, string message)
        {
            List<InstrumentHandler> handlers;
            lock (instHandlers) handlers = new List<InstrumentHandler>(instHandlers);
            foreach (InstrumentHandler handler in handlers)
                handler.OnQMacroChanged(qMacro, message);
        }

        /// <summary>
        /// Flex updates of watched instruments: each makes the instrument's new data from its current data; the
        /// instrument takes it and its handlers are told. An update that can't be applied asks for the contract anew.
        /// </summary>
        private void ApplyFlexNotices(FlexContractUpdateNotice notice)
        {
            foreach (FlexSingleContractNotice update in notice.getNotices())
            {
                Instrument inst;
                lock (instruments) inst = instruments.FindServerInum(update.Inum);
                LegacyInstrument data = inst == null ? null : inst.InstData as LegacyInstrument;
                if (data == null)
                    continue;
                try
                {
                    InstrumentData newData = null;
                    if (update is FlexPriceNotice)
                        newData = data.UpdateFromFlexPriceNotice((FlexPriceNotice)update);
                    else if (update is FlexExtendedNotice)
                        newData = data.UpdateFromFlexExtendedNotice((FlexExtendedNotice)update);
                    if (newData == null)
                    {
                        SendContractRqst(inst, false, true);
                        continue;
                    }
                    inst.ApplyInstrumentData(newData, false, 0);
                }
                catch (Exception e)
                {
                    log.Warn("Can't update " + inst.LookupSymbol + " from " + update + ": " + e.Message);
                    continue;
                }
                NotifyInstChanged(inst, InstEventArgs.ChangedVals.INST_DATA, null);
            }
        }
    }
}
