/*
 * ChartTableFieldTemplate describes one field of a chart table: its name, its kind and the label
 * of the study line it belongs to.
 */
namespace SelreVel.Charts.Models
{
    using System;

    public class ChartTableFieldTemplate
    {
        /// <summary>
        /// The members take the values 0 to 6. Each alias shares the value of its member, so
        /// casting an integer yields the same value under either name; for example, 3 is both
        /// RefBarTime and RefTime.
        /// </summary>
        public enum FieldType
        {
            StudyLine,
            TriggerPrice,
            TriggerTrend,
            RefBarTime,
            TradingDate,
            NextOpenTime,
            Scale,
            // the chart adapter's names
            SourceType = StudyLine, RefTime = RefBarTime, TradingTime = TradingDate, NextOpeningTime = NextOpenTime, ScaleType = Scale
        }

        public string FieldName;
        public FieldType Type;
        public string LineLabel;
    }
}
