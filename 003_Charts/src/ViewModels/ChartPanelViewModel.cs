using System;
using SelreVel.ApplicationModel;
using SelreVel.Charts.Models;

namespace SelreVel.Charts.ViewModels
{
    /// <summary>
    /// A panel of a chart: its rows of studies (a StudyGroup for each chart expression) and its price axis.
    /// Tells the view when the price or the scale of one of its expressions changes.
    /// </summary>
    public class ChartPanelViewModel : Model
    {
        private StudyGroupCollection studyGroups = new StudyGroupCollection();
        private PriceAxisDataModel priceAxis = new PriceAxisDataModel();

        /// <summary>The layer the panel is in, its expression's main row of studies, its height, its place in its stack and where its price axis is.</summary>
        public ChartLayerViewModel LayerViewModel { get; set; }
        public StudyGroup MasterStudyGroup { get; set; }
        public double Height { get; set; }
        public int StackIndex { get; set; }
        public SelreVel.Charts.DataModels.PriceAxisPositionFlags PriceAxisPosition { get; set; }

        public StudyGroupCollection StudyGroups
        {
            get { return this.studyGroups; }
        }

        public PriceAxisDataModel PriceAxis
        {
            get { return this.priceAxis; }
            set { this.priceAxis = value; }
        }

        /// <summary>
        /// The signature matches EventHandler, so this can be subscribed directly. "Scale" is not a
        /// property of this class, so listeners must match that name exactly as written.
        /// </summary>
        public void OnScaleChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("Scale");
        }

        /// <summary>
        /// This follows the same pattern, raising the name "Price", which is also not a property
        /// declared here.
        /// </summary>
        public void OnPriceChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("Price");
        }
    }
}
