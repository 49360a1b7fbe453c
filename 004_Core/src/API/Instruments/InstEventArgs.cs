using System;

namespace SelreVel.Core.API.Instruments
{
    public delegate void InstEventHandler(object sender, InstEventArgs e);

    /// <summary>An instrument an InstrumentHandler follows changed: its state (found, not found...) or its data.</summary>
    public class InstEventArgs : EventArgs
    {
        public enum ChangedVals
        {
            NONE,
            /// <summary>The instrument's state changed (State).</summary>
            INST_STATE,
            /// <summary>New data of the instrument came (its contract or an update).</summary>
            INST_DATA
        }

        private readonly IInstrument inst;
        private readonly ChangedVals whatChanged;
        private readonly InstState state;
        private readonly string message;

        private readonly InstFieldUpdate[] whatDataChanged;

        public InstEventArgs(IInstrument inst, ChangedVals whatChanged, InstState state, string message)
            : this(inst, whatChanged, state, message, new InstFieldUpdate[0])
        {
        }

        public InstEventArgs(IInstrument inst, ChangedVals whatChanged, InstState state, string message, InstFieldUpdate[] whatDataChanged)
        {
            this.whatDataChanged = whatDataChanged;
            this.inst = inst;
            this.whatChanged = whatChanged;
            this.state = state;
            this.message = message;
        }

        public IInstrument BaseInst { get { return inst; } }
        public ChangedVals WhatChanged { get { return whatChanged; } }
        public InstState State { get { return state; } }
        /// <summary>Why, for a state such as NOT_FOUND (the server's reason), else null.</summary>
        public string Message { get { return message; } }
        /// <summary>For INST_DATA: the values of the watched fields of the instrument's new data.</summary>
        public InstFieldUpdate[] WhatDataChanged { get { return whatDataChanged; } }

        public override string ToString()
        {
            return "InstEventArgs " + whatChanged + " " + state + " " + (inst == null ? "<null>" : inst.Symbol)
                + (message == null ? "" : " (" + message + ")");
        }
    }
}
