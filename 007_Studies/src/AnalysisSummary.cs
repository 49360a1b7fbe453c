/*
 * Holds the figures of a trade analysis summary. Win and loss trade counts and profit and loss
 * percentages are kept as strings formatted by the caller, while the profit-and-loss amounts are
 * doubles whose setters drop NaN, so a failed calculation leaves the previous value (initially 0)
 * in place. Each *String property formats its double with the shared SummaryDecimal pattern and
 * appends AppendString, so changing either field restyles every formatted amount at once.
 */
namespace SelreVel.Studies
{
    public class AnalysisSummary
    {
        public string WinTrades
        {
            get { return _winTrades; }
            set { _winTrades = value; }
        }

        public string LossTrades
        {
            get { return _lossTrades; }
            set { _lossTrades = value; }
        }

        /// <summary>
        /// Custom numeric pattern used by every *String property; the zeros force two decimals and
        /// a leading digit, so 1234.5 shows as 1,234.50 and 0.5 as 0.50 under a culture with comma
        /// grouping and dot decimals.
        /// </summary>
        public string SummaryDecimal = "#,###,##0.00";
        /// <summary>
        /// Suffix appended after every formatted amount; it is empty by default, so the strings
        /// carry no unit unless a caller sets one.
        /// </summary>
        public string AppendString = "";

        public string TotalPLString { get { return _totalPL.ToString(SummaryDecimal) + AppendString; } }
        public string AvgPLString { get { return _avgPL.ToString(SummaryDecimal) + AppendString; } }
        public string AvgPLPercentString { get { return _avgPLPercent.ToString(SummaryDecimal) + AppendString; } }
        public string ProfitString { get { return _profit.ToString(SummaryDecimal) + AppendString; } }
        public string AvgProfitString { get { return _avgProfit.ToString(SummaryDecimal) + AppendString; } }
        public string LossString { get { return _loss.ToString(SummaryDecimal) + AppendString; } }
        public string AvgLossString { get { return _avgLoss.ToString(SummaryDecimal) + AppendString; } }

        public string ProfitPercent
        {
            get { return _profitPercent; }
            set { _profitPercent = value; }
        }

        public string LossPercent
        {
            get { return _lossPercent; }
            set { _lossPercent = value; }
        }

        public double TotalPL
        {
            get { return _totalPL; }
            // Assigning NaN is ignored here and in the other double setters, so reading back after
            // setting NaN returns the older value.
            set { if (!double.IsNaN(value)) { _totalPL = value; } }
        }

        public double AvgPL
        {
            get { return _avgPL; }
            set { if (!double.IsNaN(value)) { _avgPL = value; } }
        }

        public double AvgPLPercent
        {
            get { return _avgPLPercent; }
            set { if (!double.IsNaN(value)) { _avgPLPercent = value; } }
        }

        public double Profit
        {
            get { return _profit; }
            set { if (!double.IsNaN(value)) { _profit = value; } }
        }

        public double AvgProfit
        {
            get { return _avgProfit; }
            set { if (!double.IsNaN(value)) { _avgProfit = value; } }
        }

        public double Loss
        {
            get { return _loss; }
            set { if (!double.IsNaN(value)) { _loss = value; } }
        }

        public double AvgLoss
        {
            get { return _avgLoss; }
            set { if (!double.IsNaN(value)) { _avgLoss = value; } }
        }

        #region Fields

        private string _winTrades;

        private string _lossTrades;

        private double _totalPL;

        private double _avgPL;

        private double _avgPLPercent;

        private double _profit;

        private double _avgProfit;

        private string _profitPercent;

        private double _loss;

        private double _avgLoss;

        private string _lossPercent;

        #endregion
    }
}
