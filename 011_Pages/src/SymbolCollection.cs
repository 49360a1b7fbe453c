/*
 * Holds one batch of symbols keyed by text, with flags that tell the quote page whether the batch
 * adds to or replaces the committed symbols and how its instruments are watched. Its aggregate
 * properties scan every symbol to report whether any is still pending or not found.
 */
using System.Collections.ObjectModel;

namespace SelreVel.Quotes
{
    public class SymbolCollection : KeyedCollection<string, Symbol>
    {
        private bool isAdditive;
        private bool isSnapshot;
        private bool isFlexRealTime;

        public SymbolCollection()
            : base()
        {
            // A new batch is flex real time, not snapshot and not additive unless these flags are
            // changed.
            isSnapshot = false;
            isFlexRealTime = true;
        }

        /// <summary>
        /// Keying by text makes Contains, the indexer and Remove work with the symbol string.
        /// </summary>
        protected override string GetKeyForItem(Symbol item)
        {
            return item.Text;
        }

        public bool HasNotFound
        {
            get
            {
                foreach (var item in this)
                {
                    if (item.IsNotFound)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True while any symbol is pending or a found macro still has no instrument list; the
        /// quote page waits until this is false.
        /// </summary>
        public bool IsPending
        {
            get
            {
                foreach (var item in this)
                {
                    if ((item != null && item.IsPending) || (item.IsQMacro && item.InstrumentList == null && item.IsFound))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsMacro
        {
            get
            {
                foreach (var item in this)
                {
                    if (item != null && item.IsQMacro)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsAdditive
        {
            get { return isAdditive; }
            set { isAdditive = value; }
        }

        public bool IsSnapshot
        {
            get { return isSnapshot; }
            set { isSnapshot = value; }
        }

        public bool IsFlexRealTime
        {
            get { return isFlexRealTime; }
            set { isFlexRealTime = value; }
        }
        // This is called by QuotePage class
        public void Evaluate()
        {
            // Resolves each symbol through its Evaluate(true).
            foreach (var item in this)
            {
                item.Evaluate(true);
            }
        }

        public void Evaluate(bool forceSearchSymbol)
        {
            foreach (var item in this)
            {
                item.Evaluate(forceSearchSymbol);
            }
        }
    }
}
