using System;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Charts.Models;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TSC;
using SelreVel.Core.API.Util;
using SelreVel.Studies;

namespace SelreVel.Charts.ViewModels
{
    /// <summary>
    /// A layer of a chart: the expressions (symbols) it shows with the same bar width and window, their
    /// panels of studies, and the bars of its time-series cache (TimeArray; CurBar the last bar with data,
    /// RefBar the reference bar, ChgBar the first bar that changed). The *NoNaN values are the same for the
    /// times without the bars no expression has data for. Each data event of the cache is computed into the
    /// expressions and their studies, then told through UpdateHandler (EventType: 0 a new image, 1 a new bar, 2 data).
    /// </summary>
    public class ChartLayerViewModel : IDisposable
    {
        public delegate void StudyExtraSymbolResponseDelegate(string extraSymbol, StudyCache cache);

        /// <summary>
        /// The series asked for from the time-series cache when TSE is off.
        /// </summary>
        private static readonly TSCDescriptor[] BAR_DESCRIPTORS = {
            TSCDescriptor.OPEN, TSCDescriptor.HIGH, TSCDescriptor.LOW, TSCDescriptor.LAST, TSCDescriptor.VOLUME };
        // the studies' engine of a TSE layer merges all the series with the database bars
        private static readonly TSCDescriptor[] TSE_DESCRIPTORS = BAR_DESCRIPTORS.Concat(new[] {
            TSCDescriptor.OPEN_INT, TSCDescriptor.BUY_VOLUME, TSCDescriptor.SELL_VOLUME, TSCDescriptor.ATO_VOLUME }).ToArray();

        private int layerIndex;
        private ChartExpressionCollection expressions = new ChartExpressionCollection();
        private List<ChartPanelViewModel> panels = new List<ChartPanelViewModel>();
        private TimeAxisDataModel timeAxis = new TimeAxisDataModel();
        private InstrumentHandler instHandler;
        private TimeSeriesCache tsc;
        private IList<DateTime> timeArray;
        private bool started;
        private HashSet<ChartExpression> watching = new HashSet<ChartExpression>();

        public ChartLayerViewModel(int layerIndex)
        {
            this.layerIndex = layerIndex;
            BarWidth = BarWidthVal.DailyBarWidth;
            // By default: 100 bars back, none forward, DateTime.MaxValue as the reference time.
            BarWindow = new BarWindowState(DateTime.MaxValue, 100, 0);
            DataRules = new DataRules();
            // -1 means no bar yet.
            CurBar = RefBar = CurBarNoNaN = RefBarNoNaN = -1;
            IntradayTradingDate = IntradayNextOpeningTime = DateTime.MinValue;
            IsNewLayer = true;
        }

        public Action<int> InstrumentChangedHandler { get; set; }
        public Action<EventArgs, int> TitleUpdateHandler { get; set; }
        public Action<int> UpdateHandler { get; set; }
        public Action<ChartPanelViewModel, int, int> PanelUpdateHandler { get; set; }
        public Action<ChartExpression, int, int> PriceUpdateHandler { get; set; }
        public Action<EventArgs, int> SendAlertMessageBoxHandler { get; set; }
        public Action<int, string, int, int> OnRTDataResponse { get; set; }
        public Action<int, string, int, int, int, int, StudyExtraSymbolResponseDelegate> OnTSSExtraSymbolRequest { get; set; }

        public int LayerIndex
        {
            get { return this.layerIndex; }
        }

        public ChartExpressionCollection Expressions
        {
            get { return this.expressions; }
        }

        public List<ChartPanelViewModel> Panels
        {
            get { return this.panels; }
        }

        /// <summary>The symbol of the first expression; Symbols all of them, comma separated.</summary>
        public string Symbol
        {
            get { return this.expressions.Count > 0 ? this.expressions[0].Symbol : string.Empty; }
        }

        public string Symbols
        {
            get { return string.Join(",", this.expressions.Select(expr => expr.Symbol)); }
        }

        public int LabelIndex { get; set; }
        public TimeAxisDataModel TimeAxis
        {
            get { return this.timeAxis; }
        }

        public BarWidthVal BarWidth { get; set; }
        public BarWindowState BarWindow { get; set; }
        /// <summary>The window the bars came in (the reference time of the last bar once it is live).</summary>
        public BarWindowState ActualBarWindow
        {
            get
            {
                // Until a live bar is known, the window asked for is returned unchanged.
                if (this.timeArray == null || CurBar < 0 || CurBar >= this.timeArray.Count)
                    return BarWindow;
                // The bar counts always come from BarWindow; only the reference time moves.
                return new BarWindowState(this.timeArray[CurBar], BarWindow.BarsBack, BarWindow.BarsForward);
            }
        }
        public DataRules DataRules { get; set; }
        public bool NoGaps
        {
            get { return DataRules != null && DataRules.NoGap; }
        }
        public bool EnableTSE { get; set; }
        public bool IsTickOrTNS
        {
            get { return BarWidth.WidthType == BarWidthVal.BarWidthType.TIME_AND_SALES || BarWidth.IsZeroMinute; }
        }
        /// <summary>Bars not of time (point and figure, renko, kagi, line break): their times are not one a width.</summary>
        public bool IsSpecialChartType
        {
            get { return BarWidth.IsPointAndFigure || BarWidth.IsRenko || BarWidth.IsKagi || BarWidth.IsLineBreak; }
        }

        public IList<DateTime> TimeArray
        {
            get { return this.timeArray; }
        }
        public IList<DateTime> TimeArrayNoNaN { get; set; }
        public int CurBar { get; set; }
        public int RefBar { get; set; }
        public int ChgBar { get; set; }
        public int CurBarNoNaN { get; set; }
        public int RefBarNoNaN { get; set; }
        public int ChgBarNoNaN { get; set; }
        public int EventType { get; set; }
        public bool IsNewLayer { get; set; }
        public DateTime IntradayTradingDate { get; set; }
        public DateTime IntradayNextOpeningTime { get; set; }
        /// <summary>The bars of this layer that the primary layer has not (to drop) and the primary layer's times it has not (to add).</summary>
        public List<int> RemoveTimeSeriesIndexes { get; set; }
        public List<DateTime> AddTimeSeriesValues { get; set; }

        /// <summary>
        /// Adds the symbol to the layer: its expression with its panel (its price study group); its bars come
        /// from the time-series cache on the queue given (the core's when null) once the layer is started.
        /// </summary>
        public ChartExpression SetSymbol(CoreMain coreMain, string symbol, DelegateQueue barQueue)
        {
            if (this.instHandler == null)
            {
                // Both are created once, with the first symbol; later symbols share them, and the
                // queue given to later calls is not used.
                this.instHandler = new InstrumentHandler(coreMain, new InstEventHandler(this.OnInstChanged), null);
                this.tsc = new TimeSeriesCache(coreMain, new DQDelegateOld(this.OnData), null, barQueue);
            }
            IInstrument inst = this.instHandler.FindInstrument(symbol);
            ChartExpression expr = new ChartExpression(inst);
            // The state is copied now; OnInstChanged keeps it current afterwards.
            expr.State = inst.State;
            this.expressions.Add(expr);

            ChartPanelViewModel panel = new ChartPanelViewModel();
            panel.LayerViewModel = this;
            // The master group goes into both the panel and the expression, so OnData's
            // group.Calculate reaches the panel's studies.
            panel.MasterStudyGroup = new StudyGroup(panel, expr, true);
            panel.StudyGroups.Add(panel.MasterStudyGroup);
            expr.StudyGroups.Add(panel.MasterStudyGroup);
            this.panels.Add(panel);

            return expr;
        }

        /// <summary>The bars of the expressions are asked for (of those not found yet, once they are).</summary>
        public void Start()
        {
            // Set before the loop so instruments whose data comes later are started by
            // OnInstChanged.
            this.started = true;
            foreach (ChartExpression expr in this.expressions)
            {
                // watching.Add fails for an expression already started, so its bars are asked for
                // at most once, from here or from OnInstChanged.
                if (expr.Instrument.InstData != null && this.watching.Add(expr))
                {
                    StartBars(expr.Instrument);
                }
            }
        }

        private void StartBars(IInstrument inst)
        {
            // The layer's current width, rules and window are written to the shared cache on every
            // start, so changes affect only later starts.
            this.tsc.BarWidth = BarWidth;
            this.tsc.TSCDataRules = DataRules;
            this.tsc.SetBarWindow(BarWindow.RefBarTime, BarWindow.BarsBack, BarWindow.BarsForward);
            this.tsc.StartWatching(inst, EnableTSE ? TSE_DESCRIPTORS : BAR_DESCRIPTORS);
        }

        private void OnInstChanged(object sender, InstEventArgs e)
        {
            // Events for instruments not in this layer are ignored.
            ChartExpression expr = this.expressions.FirstOrDefault(x => x.Instrument == e.BaseInst);
            if (expr == null)
                return;
            expr.State = e.State;
            // The message is kept only for NOT_FOUND; any other state clears it.
            expr.NotFoundReason = e.State == InstState.NOT_FOUND ? e.Message : "";
            if (this.started && e.WhatChanged == InstEventArgs.ChangedVals.INST_DATA && e.BaseInst.InstData != null && this.watching.Add(expr))
            {
                StartBars(e.BaseInst);
            }
            if (e.WhatChanged == InstEventArgs.ChangedVals.INST_DATA && e.BaseInst.InstData != null)
            {
                // the expression's price follows its instrument's last trade
                AspenPrice price = new AspenPrice(e.BaseInst.InstData.Last, AspenScale.scaleFactory(e.BaseInst.InstData.Scale));
                // The handler runs only when the price changes. The panel index is -1 when no
                // panel's master group shows this expression.
                if (!price.Equals(expr.Price))
                {
                    expr.Price = price;
                    if (PriceUpdateHandler != null)
                        PriceUpdateHandler(expr, this.layerIndex, this.panels.FindIndex(p => p.MasterStudyGroup.Expression == expr));
                }
            }
            // Runs for every event of an instrument in this layer, whether or not its price
            // changed.
            if (InstrumentChangedHandler != null)
                InstrumentChangedHandler(this.layerIndex);
        }

        /// <summary>A data event of the time-series cache: the expressions and their studies computed on it, then told.</summary>
        private void OnData(object sender, object parms)
        {
            DataEventArgs e = parms as DataEventArgs;
            // CLEAR events and arguments of other types change nothing and raise no update.
            if (e == null || e.EventType == DataEventArgs.DataEventType.CLEAR)
                return;
            // Counted before timeArray is replaced, to tell a new bar (1) from data on existing
            // bars (2).
            int oldCount = this.timeArray == null ? 0 : this.timeArray.Count;
            // int.MaxValue marks that no expression of this layer was updated.
            int chgBar = int.MaxValue;
            foreach (InstUpdate update in e.InstUpdates)
            {
                ChartExpression expr = this.expressions.FirstOrDefault(x => x.Instrument == update.Instrument);
                if (expr == null)
                    continue;
                expr.Update(update, e);
                if (EnableTSE)
                {
                    // the engine computes on the expression's bars later: they are kept, the cache's own change
                    StudyCache c = expr.StudyCache;
                    // The series are copied into new lists, so the kept copies do not follow later
                    // changes to the cache's series; null series become empty lists.
                    c.CloneAllSeries(Copy(c.HighSeries), Copy(c.LowSeries), Copy(c.OpenSeries), Copy(c.CloseSeries), Copy(c.VolumeSeries),
                        new List<DateTime>(c.TimeSeries ?? new List<DateTime>()), Copy(c.ValueSeries), Copy(c.OpenInterestSeries),
                        Copy(c.BuyVolumeSeries), Copy(c.SellVolumeSeries), Copy(c.ATOVolumeSeries), c.LastTimeUpdate);
                }
                // the last bar with data (the reference bar when none has)
                IList<double> closes = expr.StudyCache.CloseSeries;
                int curBar = closes == null ? -1 : closes.Count - 1;
                // Trailing NaN closes are skipped: closes [1, 2, NaN, NaN] give curBar 1.
                while (curBar >= 0 && double.IsNaN(closes[curBar]))
                    curBar--;
                // With several updated expressions, CurBar ends with the value of the last one.
                CurBar = expr.StudyCache.CurBar = curBar >= 0 ? curBar : e.RefBar;
                // the studies compute on a copy of the bars (a TSE layer's on the merged bars, by its engine)
                if (!EnableTSE)
                {
                    foreach (StudyGroup group in expr.StudyGroups)
                    {
                        group.Calculate();
                    }
                }
                // The earliest bar changed over all updated expressions; a negative CurBar counts
                // as 0.
                chgBar = Math.Min(chgBar, update.CurBar < 0 ? 0 : update.CurBar);
            }
            this.timeArray = e.TimeArray;
            RefBar = e.RefBar;
            bool replace = e.EventType == DataEventArgs.DataEventType.REPLACE;
            // A REPLACE event changes the whole image, so the change starts at bar 0.
            ChgBar = (replace || chgBar == int.MaxValue) ? 0 : chgBar;
            EventType = replace ? 0 : (this.timeArray != null && this.timeArray.Count > oldCount ? 1 : 2);
            if (!EnableTSE)
            {
                // Without TSE no bars are dropped, so the NoNaN values equal the plain ones.
                TimeArrayNoNaN = this.timeArray;
                CurBarNoNaN = CurBar;
                RefBarNoNaN = RefBar;
                ChgBarNoNaN = ChgBar;
            }
            if (UpdateHandler != null)
                UpdateHandler(this.layerIndex);
        }

        private static List<double> Copy(IList<double> series)
        {
            // A null series gives an empty list.
            return series == null ? new List<double>() : new List<double>(series);
        }

        public void Dispose()
        {
            if (this.tsc != null)
            {
                this.tsc.Dispose();
                this.tsc = null;
            }
            if (this.instHandler != null)
            {
                this.instHandler.Dispose();
                this.instHandler = null;
            }
        }
    }
}
