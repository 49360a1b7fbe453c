using System;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// Hull Moving Average doc
    /// </summary>
    [DataContract]
    public class HullMovingAverageParameters : StudyParameters
    {
        /// <summary>
        /// Defaults are FirstStudy as input and a period of 10. Period is a double, so fractional
        /// values reach the half-period average and Math.Sqrt unchanged.
        /// </summary>
        private DataSeries price = DataSeries.FirstStudy;
        private double period = 10;

        /// <summary>
        /// Gets or sets the price.
        /// </summary>
        /// <value>The price.</value>
        [DataMember]
        public DataSeries Price
        {
            get { return price; }
            set { price = value; }
        }

        /// <summary>
        /// Gets or sets the period.
        /// </summary>
        /// <value>The period.</value>
        [DataMember]
        public double Period
        {
            get { return period; }
            set { period = value; }
        }

        /// <summary>
        /// Gets the parm value label.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string GetParamValueLabel()
        {
            // Formats with the current culture, so a fractional period shows that culture's
            // decimal separator.
            return Period.ToString();
        }
    }
}
