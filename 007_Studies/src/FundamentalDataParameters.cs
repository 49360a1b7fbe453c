namespace SelreVel.Studies
{
    /// <summary>
    /// Base parameter type for fundamental study
    /// </summary>
    public class FundamentalDataParameters : StudyMultipleTSCParameters
    {
        #region class members
        protected string symbol;
        protected string suffix = "";
        #endregion

        #region constructor
        /// <summary>
        /// construtor
        /// </summary>
        public FundamentalDataParameters()
            : base()
        {
        }
        #endregion

        #region public properties
        /// <summary>
        /// Stock suffix for accessing fundamental data
        /// Can be "Q" or empty.
        /// </summary>
        public string Suffix
        {
            get { return suffix; }
            set { suffix = value.ToUpper(); }
        }

        /// <summary>
        /// Stock symbol for accessing fundamental data
        /// </summary>
        public string Symbol
        {
            get { return symbol; }
            set 
            { 
                // Stored as given, while Suffix is upper-cased.
                symbol = value; 
            }
        }

        public string FundamentalLabel
        {
            // Instrument key with an underscore, e.g. "ABC" and "Q" give "ABC_Q". An empty suffix
            // still leaves the trailing underscore: "ABC_".
            get { return symbol + "_" + suffix; }
        }
        #endregion

        // Use empty text to improve the performance
        public override string GetParamValueLabel()
        {
            return "";
        }
    }
}
