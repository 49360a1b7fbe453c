namespace SelreVel.Charts.Models
{
    using System.Runtime.Serialization;
    using SelreVel.Core.API.TSC;

    [DataContract]
    public class ChartLayerDataModel
    {
        /// <summary>
        /// DataContractSerializer skips field initializers, so after deserialization this is null
        /// if the data has no Panels member.
        /// </summary>
        private ChartPanelDataModelCollection panels = new ChartPanelDataModelCollection();

        [DataMember]
        public ChartPanelDataModelCollection Panels
        {
            get { return panels; }
            set { panels = value; }
        }

        [DataMember]
        public BarWidthVal BarWidth { get; set; }

        [DataMember]
        public BarWindowState BarWindow { get; set; }

        [DataMember]
        public DataRules DataRules { get; set; }

        [DataMember]
        public string Symbols { get; set; }//For piano, symbol for formula is real formula text; for WPF, while store for MDIView, it is also real formular;

        [DataMember]
        public TimeAxisDataModel TimeAxis { get; set; }
    }
}
