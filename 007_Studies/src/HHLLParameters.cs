using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// The highest and lowest study's parameter
    /// </summary>
    [DataContract]
    public class HHLLParameters : StudyParameters
    {
        /// <summary>
        /// The period
        /// </summary>
        private int period = 20; // 20 point high/low

        /// <summary>
        /// Gets or sets the period.
        /// </summary>
        /// <value>The period.</value>
        [DataMember]
        public virtual int Period
        {
            get { return period; }

            // No range check is made, so zero or negative values are stored as given.
            set { period = value; }
        }

        /// <summary>
        /// Gets the delay.
        /// </summary>
        /// <value>The delay.</value>
        public override int Delay
        {
            // Delay follows Period, so changing Period also changes Delay. The default of 20 gives
            // 20.
            get { return period; }
        }

        /// <summary>
        /// Gets the parm value label.
        /// </summary>
        /// <returns>System.String.</returns>
        /// <value>The parm value label.</value>
        public override string GetParamValueLabel()
        {
            return Period.ToString();
        }
    }
}
