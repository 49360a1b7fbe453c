namespace SelreVel.Charts.Models
{
    using System;

    public class ChartTableFieldTemplate
    {
        public enum FieldType
        {
            StudyLine,
            TriggerPrice,
            TriggerTrend,
            RefBarTime,
            TradingDate,
            NextOpenTime,
            Scale
        }

        public string FieldName;
        public FieldType Type;
        public string LineLabel;
    }
}
