using System;
using System.Collections.Generic;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.API.Instruments
{
    /// <summary>
    /// The quote macros of an InstrumentHandler: a macro symbol is expanded by the server into its instruments;
    /// the handler tells its caller (on its dispatcher when it has one) when a macro it found changes state.
    /// </summary>
    public partial class InstrumentHandler
    {
        private QMacroEventHandler qMacroEventHandler;
        private readonly HashSet<QMacro> followedQMacros = new HashSet<QMacro>();

        public InstrumentHandler(CoreMain coreMain, InstEventHandler instEventHandler, QMacroEventHandler qMacroEventHandler, Dispatcher objectToNotify)
            : this(coreMain, instEventHandler, objectToNotify)
        {
            this.qMacroEventHandler = qMacroEventHandler;
        }

        /// <summary>
        /// Whether the symbol names a quote macro: past its leading '@'s it holds a '.' or an embedded '@'
        /// (a symbol such as @EURG10 is an instrument).
        /// </summary>
        public static bool IsQMacroSymbol(string symbol)
        {
            if (symbol == null)
                return false;
            symbol = symbol.ToUpper();
            int i = 0;
            while (i < symbol.Length && symbol[i] == '@')
                i++;
            if (i >= symbol.Length - 1)
                return false;
            if (symbol.IndexOf('.') > 0)
                return true;
            return symbol.IndexOf('@', i) > 0;
        }

        /// <summary>The quote macro of the symbol, asked of the server when the core has none yet; null for an empty symbol.</summary>
        public QMacro FindQMacro(string symbol)
        {
            return FindQMacro(symbol, false);
        }

        /// <summary>The quote macro of the symbol; forceFindFromServer asks the server again for a macro already known.</summary>
        public QMacro FindQMacro(string symbol, bool forceFindFromServer)
        {
            if (string.IsNullOrWhiteSpace(symbol) || isDisposed)
                return null;
            QMacro qMacro = coreMain.MyCacheMsgHandler.FindOrLookUpQMacro(symbol.Trim(), forceFindFromServer);
            lock (followedQMacros) followedQMacros.Add(qMacro);
            return qMacro;
        }

        /// <summary>The handler no longer tells of the macro.</summary>
        public void EndWatchingQMacro(QMacro qMacro)
        {
            lock (followedQMacros) followedQMacros.Remove(qMacro);
        }

        /// <summary>The core tells of a macro's new state: passed on when this handler found the macro.</summary>
        internal void OnQMacroChanged(QMacro qMacro, string message)
        {
            if (isDisposed || qMacroEventHandler == null)
                return;
            lock (followedQMacros)
                if (!followedQMacros.Contains(qMacro))
                    return;
            QMacroEventArgs args = new QMacroEventArgs(qMacro, QMacroEventArgs.ChangedVals.STATE, qMacro.State,
                new List<IInstrument>(qMacro.Instruments), message);
            if (objectToNotify == null)
                qMacroEventHandler(this, args);
            else
                objectToNotify.BeginInvoke(qMacroEventHandler, this, args);
        }
    }
}
