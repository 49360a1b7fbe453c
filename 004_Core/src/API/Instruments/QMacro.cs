using System;
using System.Collections.Generic;
using System.Threading;

namespace SelreVel.Core.API.Instruments
{
    /// <summary>
    /// A quote macro: a symbol (such as TOP@NYSE or NASDAQ.GAINERS) that the server expands into the sorted list
    /// of the instruments it stands for.
    /// </summary>
    public class QMacro
    {
        public enum QMacroState
        {
            /// <summary>Asked of the server, no answer yet.</summary>
            STATE_PENDING,
            /// <summary>Expanded: its instruments are known.</summary>
            STATE_READY,
            /// <summary>The server knows no such macro.</summary>
            STATE_NOT_FOUND,
            /// <summary>The names the chart adapter's quotes use: sorted is expanded, unknown not found; empty is no state yet.</summary>
            QMACRO_SORTED = STATE_READY, QMACRO_UNKNOWN = STATE_NOT_FOUND, QMACRO_EMPTY
        }

        private static int nextId;

        private readonly int id;
        private readonly string symbol;
        private QMacroState state;
        private List<IInstrument> instruments = new List<IInstrument>();

        internal QMacro(string symbol)
        {
            id = Interlocked.Increment(ref nextId);
            this.symbol = symbol;
            state = QMacroState.STATE_PENDING;
        }

        internal int Id
        {
            get { return id; }
        }

        public string Symbol
        {
            get { return symbol; }
        }

        public QMacroState State
        {
            get { return state; }
        }

        /// <summary>The instruments of the macro in the server's order (empty until it is ready).</summary>
        internal List<IInstrument> Instruments
        {
            get { return instruments; }
        }

        /// <summary>A request of the macro is out.</summary>
        internal bool RqstOutstanding { get; set; }

        internal void SetPending()
        {
            state = QMacroState.STATE_PENDING;
        }

        internal void SetReady(List<IInstrument> sortedInstruments)
        {
            instruments = sortedInstruments;
            state = QMacroState.STATE_READY;
        }

        internal void SetNotFound()
        {
            instruments = new List<IInstrument>();
            state = QMacroState.STATE_NOT_FOUND;
        }

        public override string ToString()
        {
            return "QMacro " + symbol + " " + state + " (" + instruments.Count + " instruments)";
        }
    }
}
