/*
 * Wraps one symbol string and resolves it through an instrument handler into either a QMacro or an
 * instrument; the state properties then read whichever was resolved.
 */
using System;
using SelreVel.Core.API.Instruments;
using System.Collections.Generic;

namespace SelreVel.Charts.Models {
	public class Symbol : IDisposable {
		private string text;
		private IInstrument instrument;
		private InstrumentHandler instrumentHandler;
		private IList<IInstrument> instrumentList;
		private QMacro qmacro;
		
		public Symbol(string text, InstrumentHandler instHandler) {
			this.text = text;
			instrumentHandler = instHandler;
			instrument = null;
			qmacro = null;
		}
		
		public void Dispose() {
			// Only a QMacro has a watch to end; the instrument reference is just dropped. With a
			// null handler nothing is released.
			if (instrumentHandler != null) {
				if (qmacro != null) {
					instrumentHandler.EndWatchingQMacro(qmacro);
					qmacro = null;
				}
				if (instrument != null) {
					instrument = null;
				}
				instrumentHandler = null;
			}
		}

		public void Evaluate() {
			// Only one of qmacro or instrument is set, chosen by the form of the text.
			if (InstrumentHandler.IsQMacroSymbol(text)) {
				qmacro = instrumentHandler.FindQMacro(text);
			} else {
				instrument = instrumentHandler.FindInstrument(text);
			}
		}
		
		public IInstrument Instrument {
			get { return instrument; }
		}

		// List of matching instruments if no instrument with the exact symbol can be found
		public IList<IInstrument> InstrumentList {
			get { return instrumentList; }
			internal set { instrumentList = value; }
		}
		
		public bool IsQMacro {
			get {
				return (qmacro != null);
			}
		}
		
		/// <summary>
		/// A found QMacro wins; otherwise the instrument counts as found while Subscribing,
		/// Subscribed or Updated.
		/// </summary>
		public bool IsFound {
			get {
				if (qmacro != null) {
					return qmacro.State == QMacro.QMacroState.Found;
				}
				return instrument != null && (instrument.State == InstState.Subscribing || instrument.State == InstState.Subscribed || instrument.State == InstState.Updated);
			}
		}
		
		public bool IsPending {
			get {
				// Before Evaluate resolves anything, the symbol reads as pending, while IsFound
				// and IsNotFound both stay false.
				if (qmacro == null && instrument == null) {
					return true;
				}
				if (qmacro != null) {
					return qmacro.State == QMacro.QMacroState.Pending;
				}
				return instrument.State == InstState.Pending;
			}
		}
		
		public bool IsNotFound {
			get {
				if (qmacro != null) {
					return qmacro.State == QMacro.QMacroState.NotFound;
				}
				return instrument != null && instrument.State == InstState.NotFound;
			}
		}

		public QMacro QMacro {
			get { return qmacro; }
		}

		public string Text {
			get { return text; }
		}
	}
}
