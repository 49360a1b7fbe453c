/*
 * Wraps one symbol text and resolves it through the instrument handler. The result is either a
 * single instrument or, when the handler classes the text as a macro, a macro whose instrument
 * list the quote page fills in later. The state properties read the resolved instrument's or
 * macro's state, so they are meaningful only after Evaluate. Dispose ends macro watching and
 * releases the handler.
 */
using System;
using System.Collections.Generic;
using SelreVel.Core.API.Instruments;

namespace SelreVel.Quotes
{
    public class Symbol : IDisposable
    {
        private string text;
        private IInstrument instrument;
        private InstrumentHandler instHandler;
        private List<IInstrument> instrumentList;
        private QMacro qmacro;

        /// <summary>
        /// Nothing is resolved here; Evaluate does the lookup.
        /// </summary>
        public Symbol(string text, InstrumentHandler handler)
        {
            this.text = text;
            instHandler = handler;
        }

        #region IDisposable Members

        /// <summary>
        /// Ends macro watching if there is a macro and drops the handler, so a second call does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (instHandler != null)
            {
                if (qmacro != null)
                    instHandler.EndWatchingQMacro(qmacro);
                if (instrument != null)
                    instrument = null;
                instHandler = null;
            }
        }
        #endregion

        // Called by QuotePage to call instHandler.FindInstrument
        public void Evaluate()
        {
            // The handler decides whether the text is a macro, and this call sets only one of
            // qmacro and instrument.
            if (InstrumentHandler.IsQMacroSymbol(text))
            {
                qmacro = instHandler.FindQMacro(text);
            }
            else
            {
                instrument = instHandler.FindInstrument(text);
            }
        }

        public void Evaluate(bool forceFindSymbolFromServer)
        {
            if (InstrumentHandler.IsQMacroSymbol(text))
            {
                qmacro = instHandler.FindQMacro(text, true);
            }
            else
            {
                instrument = instHandler.FindInstrument(text);
            }
        }

        public IInstrument Instrument
        {
            get { return instrument; }
        }

        /// <summary>
        /// Set from the macro's sorted instruments once it is ready and null until then, which the
        /// collection counts as still pending.
        /// </summary>
        public List<IInstrument> InstrumentList
        {
            get { return instrumentList; }
            set { instrumentList = value; }
        }

        public bool IsQMacro
        {
            get { return (qmacro != null); }
        }

        /// <summary>
        /// A plain instrument counts as found once it is ready, updated or dead, but a macro only
        /// once it is ready.
        /// </summary>
        public bool IsFound
        {
            get
            {
                if (qmacro != null)
                    return qmacro.State == QMacro.QMacroState.STATE_READY;
                else
                    return instrument.State == InstState.STATE_READY ||
                        instrument.State == InstState.STATE_UPDATED ||
                        instrument.State == InstState.STATE_DEAD;
            }
        }

        /// <summary>
        /// Pending means the lookup hasn't settled yet; the quote page waits while any symbol in a
        /// batch is pending.
        /// </summary>
        public bool IsPending
        {
            get
            {
                if (qmacro != null)
                    return qmacro.State == QMacro.QMacroState.STATE_PENDING;
                else
                    return instrument.State == InstState.STATE_PENDING;
            }
        }

        public bool IsNotFound
        {
            get
            {
                if (qmacro != null)
                    return qmacro.State == QMacro.QMacroState.STATE_NOT_FOUND;
                else
                    return instrument.State == InstState.STATE_NOT_FOUND;
            }
        }

        public QMacro QMacro
        {
            get
            {
                return qmacro;
            }
        }

        public string Text
        {
            get { return text; }
        }
    }
}
