/*
 * PriceAxisDataModel holds the serializable settings of a chart panel's price axis. In code, a new
 * instance starts with auto-scaling on, a center and decibels of 1.0, and a scale index of 18.
 * Data-contract deserialization skips field initializers, so members missing from stored data come
 * back as false or zero, not these defaults.
 */
using System.Runtime.Serialization;

namespace SelreVel.Charts.Models
{
    [DataContract]
    public class PriceAxisDataModel
    {
        private bool autoScale = true;
        private double center = 1.0;
        private double decibels = 1.0;
        private int scaleIndex = 18;
        private int percentBaseIndex;

        private ScaleType scaleType;

        [DataMember]
        public bool AutoScale
        {
            get { return this.autoScale; }
            set { this.autoScale = value; }
        }

        [DataMember]
        public double Center
        {
            get { return this.center; }
            set { this.center = value; }
        }

        [DataMember]
        public double Decibels
        {
            get { return this.decibels; }
            set { this.decibels = value; }
        }

        [DataMember]
        public int ScaleIndex
        {
            get { return this.scaleIndex; }
            set { this.scaleIndex = value; }
        }

        [DataMember]
        public ScaleType ScaleType
        {
            get { return this.scaleType; }
            set { this.scaleType = value; }
        }

        [DataMember]
        public int PercentBaseIndex
        {
            get { return this.percentBaseIndex; }
            set { this.percentBaseIndex = value; }
        }
    }
}
