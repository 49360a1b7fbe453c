/*
 * Shapes of the matrix messages. A base request names the session, the matrix, the command and
 * whether to reset the queue. One derived request carries a list of study groups and a list of
 * symbols. Another carries named study template groups and symbol items. The response maps each
 * symbol to the field values that changed.
 */
using System;
using System.Collections.Generic;

using SelreVel.Core.API.TSC;

namespace ELNODOR.ChartAdapter.Message
{
    public enum MatrixCmd
    {
        INIT_SYMBOL_REQUEST,
        CLEAR_ALL_SYMBOL
    }

    /// <summary>a request of the client about one of its matrices (MatrixID): symbols watched through chart tables</summary>
    public class BravilioMatrixRequest
    {
        public string ClientSessionID { get; set; }
        public string MatrixID { get; set; }
        public MatrixCmd CmdType { get; set; }
        public bool ResetQueue { get; set; }
    }

    /// <summary>
    /// Exchange is an integer code kept alongside the symbol; its values are not defined here.
    /// </summary>
    public class SymbolItem
    {
        public string Symbol { get; set; }
        public int Exchange { get; set; }
    }

    /// <summary>one bar width and window of a matrix, with its studies and the fields it shows</summary>
    public class MatrixStudyGroup
    {
        public BarWidthVal BarWidth { get; set; }
        public BarWindowState BarWindow { get; set; }
        public List<AddStudyRequest> StudyList { get; set; }
        public List<object> TrendList { get; set; }
        public List<FieldTemplate> Template { get; set; }
        public int DelayNextGroup { get; set; }
    }

    public class BravilioMatrixGhostRequest : BravilioMatrixRequest
    {
        /// <summary>
        /// Groups and symbols are separate lists in one request, so every group in the message is
        /// paired with the same symbol list.
        /// </summary>
        public IList<MatrixStudyGroup> StudyGroups { get; set; }
        public IList<SymbolItem> Symbols { get; set; }
        public bool ClearChart { get; set; }
        public bool IsFlexRealTime { get; set; }
        public bool AllData { get; set; }
    }

    /// <summary>
    /// Wraps a single AddStudyRequest, so a template names its layer, panel and study.
    /// </summary>
    public class StudyTemplate
    {
        public AddStudyRequest Study { get; set; }
    }

    public class StudyTemplateGroup
    {
        public BarWidthVal BarWidth { get; set; }
        public BarWindowState BarWindow { get; set; }
        public List<FieldTemplate> FieldTemplates { get; set; }
        public List<StudyTemplate> StudyTemplates { get; set; }
    }

    public class BravilioMatrixStudyTemplateRequest : BravilioMatrixRequest
    {
        /// <summary>
        /// Each group is keyed by a string and has its own bar width, window, field templates and
        /// study templates.
        /// </summary>
        public IDictionary<string, StudyTemplateGroup> StudyTemplateGroups { get; set; }
        public IList<SymbolItem> SymbolItems { get; set; }
    }

    /// <summary>the values of the matrix that changed: symbol -> field -> value</summary>
    public class BravilioMatrixDataResponse
    {
        public string MatrixID { get; set; }
        /// <summary>
        /// The inner values are typed as object, so each field can hold any kind of value.
        /// </summary>
        public Dictionary<string, IDictionary<string, Object>> MatrixData { get; set; }
    }
}
