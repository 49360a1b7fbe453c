/*
 * ChartPanelDataModel holds the serializable settings of one chart panel: its studies, trend
 * lines, price axis, height and display flags. After data-contract deserialization, constructors
 * and field initializers have not run, so the collection getters create empty collections on
 * demand. PriceSnap and ShowCurrentPrice keep nullable backing fields so that an unset value reads
 * as true.
 */
namespace SelreVel.Charts.Models
{
    using System.Runtime.Serialization;
    using SelreVel.TrendLines.Models;

    [DataContract]
    public class ChartPanelDataModel
    {
        private StudyDataModelCollection studies = new StudyDataModelCollection();
        private TrendObjectCollection trendLines = new TrendObjectCollection();
        private PriceAxisDataModel priceAxis;
        /// <summary>
        /// Null means the value was never set or was absent from the serialized data.
        /// </summary>
        private bool? priceSnap;
        private bool? showCurrentPrice;
        private bool? showStudyValues;
        private bool? showTrendValues;

        [DataMember]
        public PriceAxisDataModel PriceAxis
        {
            get { return this.priceAxis; }
            set { this.priceAxis = value; }
        }

        [DataMember]
        public StudyDataModelCollection Studies
        {
            get
            {
                // Creating the collection here keeps callers from seeing null after
                // deserialization or after Studies was set to null.
                if (studies == null)
                {
                    studies = new StudyDataModelCollection();
                }
                return this.studies;
            }
            set { this.studies = value; }
        }

        [DataMember]
        public TrendObjectCollection TrendLines
        {
            get
            {
                if (trendLines == null)
                {
                    trendLines = new TrendObjectCollection();
                }
                return this.trendLines;
            }
            set { this.trendLines = value; }
        }

        [DataMember]
        public double Height { get; set; }

        [DataMember]
        public bool HideGridLines { get; set; }

        [DataMember]
        public bool PriceSnap
        {
            // A value that was never assigned reads as true; an explicit false is kept.
            get { return (this.priceSnap == null) ? true : (bool)this.priceSnap; }
            set { this.priceSnap = value; }
        }

        [DataMember]
        public bool ShowCurrentPrice
        {
            get { return (this.showCurrentPrice == null) ? true : (bool)this.showCurrentPrice; }
            set { this.showCurrentPrice = value; }
        }

        [DataMember]
        public bool ShowStudyValues { get; set; }

        [DataMember]
        public bool ShowTrendValues { get; set; }
    }
}
