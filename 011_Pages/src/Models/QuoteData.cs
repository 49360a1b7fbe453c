using System.Linq;
using Newtonsoft.Json;

namespace SelreVel.Quotes.Models
{
    /// <summary>
    /// This class is to describe a field of a quote.
    /// </summary>
    public class QuoteData
    {
        /// <summary>
        /// ID of a field.
        /// </summary>
        public int ID
        {
            // Numeric field ID, unlike the string symbol held in Quote.ID.
            get;
            set;
        }
        /// <summary>
        /// The value of the field. Could be null.
        /// </summary>
        public object Value
        {
            // Typed as object, so its runtime type varies per field and callers must check it
            // before casting.
            get;
            set;
        }
        /// <summary>
        /// Error information of the field. Could be null.
        /// </summary>
        public string Error
        {
            get;
            set;
        }
    }

    /// <summary>
    /// This class is to describe a field of a quote as well. It extends from the QuoteData class, but it contains more information.
    /// </summary>
    public class QuoteFullData : QuoteData
    {
        /// <summary>
        /// The Code of the Field. Could be null.
        /// </summary>
        public string Code
        {
            // Adds the field code on top of the inherited ID, Value and Error.
            get;
            set;
        }
    }
}
