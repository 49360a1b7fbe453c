namespace SelreVel.Studies
{
    /// <summary>
    /// Base parameter type for fundamental study
    /// </summary>
    public class FundFlowDataParameters : StudyMultipleTSCParameters
    {
        #region class members
        protected string symbol;
        private string prevSymbol;
        private string prevSuffix;
        protected string suffix = "";
        #endregion

        #region constructor
        /// <summary>
        /// construtor
        /// </summary>
        public FundFlowDataParameters()
            : base()
        {
        }
        #endregion

        #region public properties
        /// <summary>
        /// Stock symbol for accessing fundamental data
        /// </summary>
        public string Symbol
        {
            get { return symbol; }
            set 
            {
                // The previous symbol is kept only when a non-empty one is replaced, so the first
                // assignment leaves PrevSymbol unset. The value is stored upper-cased, and null
                // throws.
                if (!string.IsNullOrEmpty(symbol))
                    prevSymbol = symbol;
                symbol = value.ToUpper(); 
            }
        }

        /// <summary>
        /// Stock suffix for accessing fundamental data
        /// Can be "Q" or empty.
        /// </summary>
        public string Suffix
        {
            get { return suffix; }
            set 
            {
                // Same rule as Symbol: an empty suffix is never recorded as the previous one.
                if (!string.IsNullOrEmpty(suffix))
                    prevSuffix = suffix;
                suffix = value.ToUpper(); 
            }
        }

        public string PrevSymbol
        {
            get { return prevSymbol; }
        }

        public string PrevSuffix
        {
            get { return prevSuffix; }
        }

        public string FundFlowSymbol
        {
            // Instrument key, e.g. "ABC" and "Q" give "ABCQ"; with the default empty suffix it is
            // the bare symbol.
            get { return symbol + suffix; }
        }
        #endregion

        // Use empty text to improve the performance
        public override string GetParamValueLabel()
        {
            return "";
        }
    }
}
