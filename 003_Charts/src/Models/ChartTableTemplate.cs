/*
 * ChartTableTemplate indexes chart table fields by panel and then by study. AddField creates both
 * levels on demand and appends, so repeated calls with the same name add duplicate entries in call
 * order. GetFieldList returns the stored list itself, or null when either index is unknown.
 */
namespace SelreVel.Charts.Models
{
    using System;
    using System.Collections.Generic;

    public class ChartTableTemplate
    {
        /// <summary>
        /// Maps a panel index to a map from study index to that study's ordered fields.
        /// </summary>
        private Dictionary<int, Dictionary<int, List<ChartTableFieldTemplate>>> m_template;

        public ChartTableTemplate()
        {
            m_template = new Dictionary<int, Dictionary<int, List<ChartTableFieldTemplate>>>();
        }

        public void AddField(string name, int panelIndex, int studyIndex, int fieldType, string lineLabel)
        {
            Dictionary<int, List<ChartTableFieldTemplate>> panelDict = null;
            if (m_template.ContainsKey(panelIndex))
            {
                panelDict = m_template[panelIndex];
            }
            else
            {
                panelDict = new Dictionary<int, List<ChartTableFieldTemplate>>();
                m_template.Add(panelIndex, panelDict);
            }
            List<ChartTableFieldTemplate> fieldList = null;
            if (panelDict.ContainsKey(studyIndex))
            {
                fieldList = panelDict[studyIndex];
            }
            else
            {
                fieldList = new List<ChartTableFieldTemplate>();
                panelDict.Add(studyIndex, fieldList);
            }

            ChartTableFieldTemplate field = new ChartTableFieldTemplate();
            field.FieldName = name;
            // An enum cast does not validate its value, so integers outside 0 to 6 are stored as
            // they are.
            field.Type = (ChartTableFieldTemplate.FieldType)fieldType;
            field.LineLabel = lineLabel;
            fieldList.Add(field);
        }

        public List<ChartTableFieldTemplate> GetFieldList(int panelIndex, int studyIndex)
        {
            Dictionary<int, List<ChartTableFieldTemplate>> panelDict = null;
            if (m_template.ContainsKey(panelIndex))
            {
                panelDict = m_template[panelIndex];
            }
            if (panelDict == null)
            {
                // Callers must handle null rather than an empty list.
                return null;
            }
            List<ChartTableFieldTemplate> list = null;
            if (panelDict.ContainsKey(studyIndex))
            {
                list = panelDict[studyIndex];
            }
            return list;
        }
    }
}
