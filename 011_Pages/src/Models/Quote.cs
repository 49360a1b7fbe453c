using Newtonsoft.Json;

namespace SelreVel.Quotes.Models
{
    /// <summary>
    /// This class is to describe a quote.
    /// </summary>
    public class Quote
    {
        /// <summary>
        /// Symbol of a Instrument.
        /// </summary>
        public string ID
        {
            get;
            set;
        }
        /// <summary>
        /// The Result of a quote. It could be null, and it also could contain a list of QuoteData.
        /// </summary>
        public object Result
        {
            // Declared as object, so callers must check for null and the runtime type before
            // casting.
            get;
            set;
        }
    }
}
