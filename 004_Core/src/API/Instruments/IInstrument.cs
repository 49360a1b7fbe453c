using System;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.Instruments;

namespace SelreVel.Core.API.Instruments
{
    /// <summary>
    /// An instrument as the clients of the core see it: its symbol, its state with the server and its data.
    /// </summary>
    public interface IInstrument : IAspenDisposable
    {
        int Id { get; }

        string Symbol { get; }

        string Description { get; }

        string LookupSymbol { get; }

        InstState State { get; }

        string NotFoundReason { get; }

        InstrumentData InstData { get; }
    }

    /// <summary>Told when watched fields of an instrument change.</summary>
    public interface IInstrumentWatcher
    {
        void FieldsChanged(IInstrument inst, InstFieldUpdate[] updates);
    }

    /// <summary>A quote field that a page or a client can watch.</summary>
    public interface IQuoteField
    {
        int Id { get; }
    }
}
