/*
 * Holds the extra symbol a multi-TSC study reads, the symbol it replaced, and a separate Aspen
 * pair stored without case change. ResetExtraSymbol undoes one symbol change and falls back to
 * "SET" when no previous symbol is known.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// Base parameter type for fundamental study
    /// </summary>
    [DataContract]
    public abstract class StudyMultipleTSCParameters : StudyParameters
    {
        #region class members
        private string extraSymbol;
        private string previousExtraSymbol;
        private string extraAspenSymbol;
        private string previousExtraAspenSymbol;
        #endregion

        #region constructor
        /// <summary>
        /// construtor
        /// </summary>
        public StudyMultipleTSCParameters()
            : base()
        {
            // A new instance starts on the default symbol, so ExtraSymbol is never null before it
            // is set.
            extraSymbol = DEFAULT_EXTRA_SYMBOL;
        }

        #endregion

        #region public properties
        /// <summary>
        /// Stock symbol for calculating fundflow (weighted price changed by trade volume).
        /// </summary>
        public string ExtraSymbol
        {
            get { return extraSymbol; }
            set 
            { 
                // Stored upper-cased, so "abc" reads back as "ABC".
                extraSymbol = value.ToUpper();
            }
        }

        public string PreviousExtraSymbol
        {
            get { return previousExtraSymbol; }
            set
            {
                previousExtraSymbol = value.ToUpper();
            }
        }

        public string ExtraAspenSymbol
        {
            get { return extraAspenSymbol; }
            set
            { 
                extraAspenSymbol = value;
            }
        }

        public string PreviousExtraAspenSymbol
        {
            get { return previousExtraAspenSymbol; }
            set
            {
                previousExtraAspenSymbol = value;
            }
        }

        private const string DEFAULT_EXTRA_SYMBOL = "SET";
        /// <summary>
        /// Returns false when the current symbol already equals the previous one, leaving nothing
        /// to undo. Example: extra "ABC" with a null previous becomes "SET" and the method returns
        /// true. The Aspen symbol is restored whenever it returns true.
        /// </summary>
        public bool ResetExtraSymbol()
        {
            if (extraSymbol.Equals(previousExtraSymbol))
                return false;

            extraSymbol = string.IsNullOrEmpty(previousExtraSymbol) ? DEFAULT_EXTRA_SYMBOL :
                                                               previousExtraSymbol;

            extraAspenSymbol = previousExtraAspenSymbol;
            return true;
        }  

        #endregion

    }
}
