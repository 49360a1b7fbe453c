/*
 * Turns a list of per-bar text markers into numbered trades and two summary rows. Setting
 * DataSeries or calling Calculate(BarWidthVal) runs Calculate, which needs FirstBar and LastBarr
 * to be non-negative. It rebuilds Transactions by pairing a Top-aligned marker (entry) with the
 * next Bottom-aligned marker (exit), then rebuilds Summarys from those trades. The first summary
 * row is in price units and the second in percent. Both collections are observable, so listeners
 * see each Clear and Add.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SelreVel.Core.API.TSC;
using SelreVel.Utilities;

using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    [DataContract]
	public class ExpertAnalysis
	{
		int _firstBar = -1;
		int _lastBar = -1;
		BarWidthVal _barWidth;
		ObservableCollection<AnalysisTransaction> _transactions = new ObservableCollection<AnalysisTransaction>();
		ObservableCollection<AnalysisSummary> _summarys = new ObservableCollection<AnalysisSummary>();
		/// <summary>
		/// Last non-null list passed to DataSeries; a null assignment leaves it unchanged.
		/// </summary>
		List<StudyText> _dataSeries;
		
		public int FirstBar { get { return _firstBar; } set { _firstBar = value; } }
		
		public int LastBarr { get { return _lastBar; } set { _lastBar = value; } }
		
		public BarWidthVal BarWidth { get { return _barWidth; } set { _barWidth = value; } }
		
		public ObservableCollection<AnalysisTransaction> Transactions
		{
			get { return _transactions; }
		}
		
		public ObservableCollection<AnalysisSummary> Summarys
		{
			get	{ return _summarys;	}
		}
		
		public List<StudyText> DataSeries
		{
            get { return _dataSeries; }

			set
			{
                // in case null is returned
                if (value == null)
                {
                    // A null list clears the results but keeps the previous _dataSeries, so a
                    // later Calculate(BarWidthVal) recomputes from the old list.
                    Transactions.Clear();
                    Summarys.Clear();
                    return;
                }

                _dataSeries = value;

                Calculate();
            }
		}

        /// <summary>
        /// Stores the width that is copied into each new transaction for date formatting, then
        /// recomputes from the stored series.
        /// </summary>
        public void Calculate(BarWidthVal barWidth)
        {
            _barWidth = barWidth;
            Calculate();
        }

        void Calculate()
        {
            StudyText t = null;
            AnalysisTransaction info = null;
            int i = 0;
            
            // With the default -1 bars or an empty series nothing is recomputed, and the previous
            // Transactions and Summarys stay as they are.
            if (_dataSeries != null && _dataSeries.Count > 0 && FirstBar > -1 && LastBarr > -1)
            {
                Transactions.Clear();

                for (int a = 0; a < _dataSeries.Count; a++)
                {
                    t = _dataSeries[a];
                    // Only bars after FirstBar up to and including LastBarr are scanned. Example:
                    // FirstBar 0, LastBarr 10, Top markers at 2 and 4, Bottom at 6 and 8 give one
                    // trade from bar 2 to bar 6. The extra Top and Bottom are ignored, and an
                    // entry still open at LastBarr is never added.
                    if (t != null && a > FirstBar && a <= LastBarr)
                    {
                        if (info == null && t.VerticalAlignment == System.Windows.VerticalAlignment.Top)
                        {
                            info = new AnalysisTransaction();

                            i++;
                            info.BarWidth = _barWidth;
                            info.Trade = i;
                            info.EntryDate = t.Time;
                            info.EntryPrice = t.Close;
                        }
                        else if (info != null
                            && t.VerticalAlignment == System.Windows.VerticalAlignment.Bottom)
                        {
                            info.ExitDate = t.Time;
                            info.ExitPrice = t.Close;

                            Transactions.Add(info);

                            info = null;
                        }
                    }
                }

                Summarys.Clear();

                int win = 0;
                int lose = 0;

                double plTotal = 0;
                double pctplTotal = 0;
                double profitTotal = 0;
                double pctprofitTotal = 0;
                double lossTotal = 0;
                double pctlossTotal = 0;

                foreach (AnalysisTransaction sti in Transactions)
                {
                    // A trade with zero profit/loss counts as neither a win nor a loss but still
                    // adds to the totals below.
                    if (sti.ProfitLoss > 0)
                    {
                        win++;
                        profitTotal += sti.ProfitLoss;
                        pctprofitTotal += sti.PctProfitLoss;
                    }
                    else if (sti.ProfitLoss < 0)
                    {
                        lose++;
                        lossTotal += sti.ProfitLoss;
                        pctlossTotal += sti.PctProfitLoss;
                    }

                    plTotal += sti.ProfitLoss;
                    pctplTotal += sti.PctProfitLoss;
                }

                AnalysisSummary sts = new AnalysisSummary();

                sts.WinTrades = win.ToString();
                sts.LossTrades = lose.ToString();

                sts.TotalPL = plTotal;
                // Averages divide by the counts, so flat trades change neither the total nor the
                // divisor: results +4, -2, 0 give TotalPL 2 and AvgPL 1. With no wins or no losses
                // the matching average is 0/0, which is NaN.
                sts.AvgPL = plTotal / (win + lose);

                sts.Profit = profitTotal;
                sts.AvgProfit = profitTotal / win;

                sts.Loss = lossTotal;
                sts.AvgLoss = lossTotal / lose;

                Summarys.Add(sts);

                AnalysisSummary sts2 = new AnalysisSummary();
                // Same layout as the first row, filled from the percent results and tagged with a
                // percent suffix.
                sts2.AppendString = "%";

                sts2.TotalPL = pctplTotal;
                sts2.AvgPL = pctplTotal / (win + lose);

                sts2.Profit = pctprofitTotal;
                sts2.AvgProfit = pctprofitTotal / win;

                sts2.Loss = pctlossTotal;
                sts2.AvgLoss = pctlossTotal / lose;

                Summarys.Add(sts2);
            }
        }
    }
}
