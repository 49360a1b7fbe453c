using System;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Charts.Models;

namespace SelreVel.Charts.ViewModels
{
    /// <summary>
    /// A chart: its layers (the first is the primary one, the others compare), the bars dropped from all
    /// layers because no layer has data there (NaNIndexList), and the fields a chart table shows (Template).
    /// </summary>
    public class Chart : IDisposable
    {
        private List<ChartLayerViewModel> layers = new List<ChartLayerViewModel>();
        private List<int> nanIndexList = new List<int>();
        private ChartTableTemplate template = new ChartTableTemplate();

        public List<ChartLayerViewModel> Layers
        {
            get { return this.layers; }
        }

        public ChartLayerViewModel Layer(int index)
        {
            // An index out of range gives null instead of an exception.
            return (index >= 0 && index < this.layers.Count) ? this.layers[index] : null;
        }

        public ChartLayerViewModel AddLayer()
        {
            // A new layer's index is its position, which holds only while layers are appended and
            // none are removed.
            ChartLayerViewModel layer = new ChartLayerViewModel(this.layers.Count);
            this.layers.Add(layer);
            return layer;
        }

        public int PrimaryLayerIndex { get; set; }

        /// <summary>True when layers are compared or a layer leaves out the bars without data: the bars then follow the no-gap times.</summary>
        public bool IsMultipleLayerOrNaN
        {
            // With one layer this is true only when that layer's data rules ask for no gaps.
            get { return this.layers.Count > 1 || this.layers.Any(layer => layer.NoGaps); }
        }

        public List<int> NaNIndexList
        {
            get { return this.nanIndexList; }
            set { this.nanIndexList = value; }
        }

        public ChartTableTemplate Template
        {
            get { return this.template; }
            set { this.template = value; }
        }

        /// <summary>The panel's number counted over the panels of all layers, in layer order.</summary>
        public int GetGroupIndex(int layerIndex, int panelIndex)
        {
            int groupIndex = panelIndex;
            // A layerIndex past the last layer adds the panels of all layers. Layers of 2 and 3
            // panels give GetGroupIndex(2, 1) = 1 + 2 + 3 = 6.
            for (int i = 0; i < layerIndex && i < this.layers.Count; i++)
            {
                groupIndex += this.layers[i].Panels.Count;
            }
            return groupIndex;
        }

        public void Dispose()
        {
            foreach (ChartLayerViewModel layer in this.layers)
            {
                layer.Dispose();
            }
            this.layers.Clear();
        }
    }
}
