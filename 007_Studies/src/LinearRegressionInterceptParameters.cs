#region using
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
#endregion
namespace SelreVel.Studies
{
    /// <summary>
    /// Linear Regression intercept study parameters
    /// </summary>
    [DataContract]
    public class LinearRegressionInterceptParameters : StudyParameters
    {
        /// <summary>
        /// The period to use on the regression calculation
        /// </summary>
        [DataMember]
        public int Period
        {
            get
            {
                return this.period;
            }
            set
            {
                // Zero or negative values are ignored, so the period keeps its last valid value
                // (14 by default) and is always at least 1.
                if (value > 0)
                    this.period = value;
            }
        }
        /// <summary>
        /// The data series over which to perform the regression calculation
        /// </summary>
        [DataMember]
        public DataSeries Price
        {
            get { return this.price; }
            set { this.price = value; }
        }
        /// <summary>
        /// Returns the period as text
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // ToString and GetParamValueLabel both give the bare period number.
            return this.period.ToString();
        }

        /// <summary>
        /// The delay equals the regression period, so changing Period moves it one for one.
        /// </summary>
        public override int Delay
        {
            get
            {
                return this.period;
            }
        }
        /// <summary>
        /// Label showing the parameter value
        /// </summary>
        /// <returns></returns>
        public override string GetParamValueLabel()
        {
            return this.Period.ToString();
        }

        #region Member data
        private int period = 14;
        private DataSeries price = DataSeries.FirstStudy;
        #endregion

    }//class
}//ns
