using System;
using System.Collections.Generic;

namespace SelreVel.Core.API.Instruments
{
    public delegate void QMacroEventHandler(object sender, QMacroEventArgs e);

    /// <summary>A quote macro an InstrumentHandler follows changed state: pending, expanded or not found.</summary>
    public class QMacroEventArgs : EventArgs
    {
        public enum ChangedVals
        {
            NONE,
            /// <summary>The macro's state changed (State).</summary>
            STATE
        }

        private readonly QMacro qMacro;
        private readonly ChangedVals whatChanged;
        private readonly QMacro.QMacroState state;
        private readonly ICollection<IInstrument> sortedInstruments;
        private readonly string message;

        public QMacroEventArgs(QMacro qMacro, ChangedVals whatChanged, QMacro.QMacroState state, ICollection<IInstrument> sortedInstruments, string message)
        {
            this.qMacro = qMacro;
            this.whatChanged = whatChanged;
            this.state = state;
            this.sortedInstruments = sortedInstruments;
            this.message = message;
        }

        public QMacro MyQMacro { get { return qMacro; } }
        public ChangedVals WhatChanged { get { return whatChanged; } }
        public QMacro.QMacroState State { get { return state; } }
        /// <summary>The macro's instruments in the server's order (empty but when STATE_READY).</summary>
        public ICollection<IInstrument> SortedInstruments { get { return sortedInstruments; } }
        /// <summary>Why, for STATE_NOT_FOUND (the server's reason), else null.</summary>
        public string Message { get { return message; } }

        public override string ToString()
        {
            return "QMacroEventArgs " + whatChanged + " " + state + " " + (qMacro == null ? "<null>" : qMacro.Symbol)
                + (message == null ? "" : " (" + message + ")");
        }
    }
}
