/*
 * Keys Symbol objects by their text and answers whole-collection questions: whether any symbol is
 * not found or pending, and resolving all at once.
 */
using SelreVel.Core.API.Exceptions;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.KnowledgeManager;
using SelreVel.Core.API.Net;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.Subscription;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Framework;
using SelreVel.Logging.Framework;
using SelreVel.Windows.Concurrency;

namespace SelreVel.Charts.Models {
	public class SymbolCollection : AGKeyedCollection<string, Symbol> {
		
		private bool isAdditive;
		private bool isFlexRealTime;
		
		public SymbolCollection() {
		}
		
		/// <summary>
		/// Keying by Text means two Symbols with the same text map to the same key.
		/// </summary>
		protected override string GetKeyForItem(Symbol item) {
			return item.Text;
		}
		
		/// <summary>
		/// True if any one symbol is not found; an empty collection gives false, as does IsPending.
		/// </summary>
		public bool HasNotFound {
			get {
				foreach (Symbol symbol in base.Values) {
					if (symbol.IsNotFound) {
						return true;
					}
				}
				return false;
			}
		}
		
		public bool IsPending {
			get {
				foreach (Symbol symbol in base.Values) {
					if (symbol.IsPending) {
						return true;
					}
				}
				return false;
			}
		}
		
		public bool IsAdditive {
			get { return isAdditive; }
			set { isAdditive = value; }
		}
		
		public bool IsFlexRealTime {
			get { return isFlexRealTime; }
			set { isFlexRealTime = value; }
		}
		
		public void Evaluate() {
			foreach (Symbol symbol in base.Values) {
				symbol.Evaluate();
			}
		}
	}
}
