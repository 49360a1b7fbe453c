using System;
using System.Collections.Generic;

using SelreVel.Core.API.TSC;

namespace ELNODOR.ChartAdapter.Message
{
    /// <summary>a request of the client about one of its charts (ChartID)</summary>
    public class BravilioChartRequest
    {
        public string ChartID { get; set; }
    }

    /// <summary>a chart that shows the fields of Template for each of Symbols, with the studies of StudyList</summary>
    public class ChartTableRequest : BravilioChartRequest
    {
        public IList<string> Symbols { get; set; }
        public List<FieldTemplate> Template { get; set; }
        public bool ClearChart { get; set; }
        public bool IsFlexRealTime { get; set; }
        public bool AllData { get; set; }
        public List<AddStudyRequest> StudyList { get; set; }
        public List<object> TrendList { get; set; }
        public BarWidthVal BarWidth { get; set; }
        public BarWindowState BarWindow { get; set; }
    }

    /// <summary>
    /// Only the inherited ChartID names the chart to remove.
    /// </summary>
    public class RemoveChartRequest : BravilioChartRequest
    {
    }

    /// <summary>a study (StudyID, as StudyCommands names it) added to a panel of a layer of the chart</summary>
    public class AddStudyRequest : BravilioChartRequest
    {
        /// <summary>
        /// The layer and the panel, both by index, of the chart named by ChartID that receive the
        /// study.
        /// </summary>
        public int LayerIndex { get; set; }
        public int PanelIndex { get; set; }
        public string StudyID { get; set; }
    }

    /// <summary>
    /// Tells whether FieldName is read as a quote field or as a study value.
    /// </summary>
    public enum FieldType
    {
        FIELD_QUOTE,
        FIELD_STUDY
    }

    /// <summary>a field of a chart table: its name, whether a quote or a study value, and how many bars back a gap may take its value from</summary>
    public class FieldTemplate
    {
        public string FieldName { get; set; }
        public FieldType FieldType { get; set; }
        /// <summary>
        /// The number of bars back a gap may look for a value.
        /// </summary>
        public int MaxBackwardCount { get; set; }
    }
}
