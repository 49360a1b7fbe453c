using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Main;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.Instruments;
using SelreVel.Core.BaseCache.TimeSeries;
using SelreVel.Core.BaseCache.TimeSeries.DataManagers;
using SelreVel.Logging;

namespace SelreVel.Core.API.TSC
{
    /// <summary>
    /// A time series of bars for one or more instruments, of one bar width, in a window of bars, by a set of data
    /// rules: what a chart or a study watches. It builds the bars from the bar caches of the instruments
    /// (requesting what they miss from the server) and hands each change to its handler as a DataEventArgs.
    /// Its work runs on its bar queue; its handler is called there, or through the dispatcher when it has one.
    /// </summary>
    public class TimeSeriesCache : IAspenDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>How many caches of each kind of bars live (for the logs).</summary>
        public static int TSCDailyCounter, TSCIntradayCounter, TSCZMinuteCounter, TSCRenkoCounter, TSCPFCounter,
            TSCLineBreakCounter, TSCKagiCounter;

        private const int NEW_BAR_CHECK_MILLIS = 60000;

        private readonly CoreMain coreMain;
        private readonly DQDelegateOld handler;
        private readonly Dispatcher dispatcher;
        private readonly DelegateQueue barQueue;
        private readonly bool enableTSE;
        private readonly List<KeyValuePair<BaseInst, TSCDescriptor[]>> watched = new List<KeyValuePair<BaseInst, TSCDescriptor[]>>();
        private readonly Timer newBarTimer;

        private TSCBarTypeBase barType;
        private BarWidthVal barWidth = BarWidthVal.DefaultBarWidth;
        private DataRules dataRules = new DataRules();
        private BarWindowState barWindow = new BarWindowState(DateTime.MaxValue, 100, 0);
        private bool barWidthChanged = true, barWindowChanged = true, dataRulesChanged = true;
        private volatile bool isDisposed;

        public TimeSeriesCache(CoreMain coreMain, DQDelegateOld handler, Dispatcher dispatcher, DelegateQueue barQueue)
            : this(coreMain, handler, dispatcher, barQueue, false)
        {
        }

        public TimeSeriesCache(CoreMain coreMain, DQDelegateOld handler, Dispatcher dispatcher, DelegateQueue barQueue, bool enableTSE)
        {
            this.coreMain = coreMain;
            this.handler = handler;
            this.dispatcher = dispatcher;
            this.barQueue = barQueue;
            this.enableTSE = enableTSE;
            newBarTimer = new Timer(state => Enqueue(() => { if (barType != null) barType.CheckForNewBarNow(); }),
                null, NEW_BAR_CHECK_MILLIS, NEW_BAR_CHECK_MILLIS);
        }

        public CoreMain CoreMain
        {
            get { return coreMain; }
        }

        /// <summary>The queue the cache works on and its instruments' bar changes reach it through.</summary>
        public DelegateQueue BarQueue
        {
            get { return barQueue ?? coreMain.CoreDQ; }
        }

        public BarWidthVal BarWidth
        {
            get { return barWidth; }
            set
            {
                if (value == null || value.Equals(barWidth) && barType != null)
                    return;
                barWidth = value;
                barWidthChanged = true;
                Enqueue(RebuildBarType);
            }
        }

        public DataRules TSCDataRules
        {
            get { return dataRules; }
            set
            {
                if (value == null || value.Equals(dataRules))
                    return;
                dataRules = value;
                dataRulesChanged = true;
                Enqueue(() => { if (barType != null) barType.DataRulesChanged(); });
            }
        }

        public BarWindowState BarWindow
        {
            get { return barWindow; }
        }

        /// <summary>The calculator of bar dates the clients may use (null when there is none).</summary>
        public IBarDateCalculator BarDateCalc { get; internal set; }

        /// <summary>Sets the window of bars: a reference bar time (DateTime.MaxValue: the live end), bars before and after it.</summary>
        public void SetBarWindow(DateTime refBarTime, int barsBack, int barsForward)
        {
            BarWindowState newWindow = new BarWindowState(refBarTime, barsBack, barsForward);
            if (newWindow.Equals(barWindow))
                return;
            barWindow = newWindow;
            barWindowChanged = true;
            Enqueue(() => { if (barType != null) barType.BarWindowChanged(); });
        }

        public void StartWatching(IInstrument inst, TSCDescriptor[] descriptors)
        {
            StartWatching(new IInstrument[] { inst }, descriptors);
        }

        /// <summary>Starts building the series of the descriptors for the instruments.</summary>
        public void StartWatching(IInstrument[] insts, TSCDescriptor[] descriptors)
        {
            Enqueue(() =>
            {
                if (barType == null)
                    barType = CreateBarType();
                foreach (IInstrument i in insts)
                {
                    BaseInst inst = i as BaseInst;
                    if (inst == null)
                        continue;
                    lock (watched)
                    {
                        watched.RemoveAll(w => w.Key == inst);
                        watched.Add(new KeyValuePair<BaseInst, TSCDescriptor[]>(inst, descriptors));
                    }
                    barType.StartWatching(inst, descriptors);
                }
            });
        }

        public void EndWatching(IInstrument i)
        {
            BaseInst inst = i as BaseInst;
            if (inst == null)
                return;
            Enqueue(() =>
            {
                lock (watched)
                {
                    watched.RemoveAll(w => w.Key == inst);
                }
                if (barType != null)
                    barType.EndWatching(inst);
            });
        }

        /// <summary>Takes the last bar of the time-series extension for the instrument's bars.</summary>
        internal bool SaveExternalLastTSEBar(TSEExtendBar tseBar)
        {
            return barType != null && barType.SaveExternalLastTSEBar(tseBar);
        }

        /// <summary>Hands a data event to the handler, with the settings of the cache and which of them changed.</summary>
        internal void SendDataEventToStudiesAndParent(DataEventArgs args)
        {
            if (isDisposed || args == null)
                return;
            args.BarWidthVal = barWidth;
            args.BarWidthValChanged = barWidthChanged;
            args.BarWindow = barWindow;
            args.BarWindowChanged = barWindowChanged;
            args.DataRules = dataRules;
            args.DataRulesChanged = dataRulesChanged;
            args.BarDateCalc = BarDateCalc;
            args.BarDateCalcChanged = false;
            barWidthChanged = barWindowChanged = dataRulesChanged = false;

            if (handler == null)
                return;
            if (dispatcher != null)
                dispatcher.BeginInvoke(handler, this, args);
            else
                handler(this, args);
        }

        /// <summary>The kind of bars for the bar width.</summary>
        private TSCBarTypeBase CreateBarType()
        {
            switch (barWidth.WidthType)
            {
                case BarWidthVal.BarWidthType.DAILY:
                case BarWidthVal.BarWidthType.WEEKLY:
                case BarWidthVal.BarWidthType.MONTHLY:
                case BarWidthVal.BarWidthType.QUARTERLY:
                case BarWidthVal.BarWidthType.YEARLY:
                    return new TSCDaily(this, enableTSE);
                case BarWidthVal.BarWidthType.POINT_AND_FIGURE:
                    return new TSCPointAndFigure(this);
                case BarWidthVal.BarWidthType.RENKO:
                    return new TSCRenko(this);
                case BarWidthVal.BarWidthType.KAGI:
                    return new TSCKagi(this);
                case BarWidthVal.BarWidthType.LINE_BREAK:
                    return new TSCLineBreak(this);
                case BarWidthVal.BarWidthType.MINUTE:
                case BarWidthVal.BarWidthType.X_MINUTE:
                    if (barWidth.BarWidth > 0)
                        return new TSCIntraDay(this, enableTSE);
                    return new TSCZMinute(this);
                default:
                    return new TSCZMinute(this);
            }
        }

        private void RebuildBarType()
        {
            if (barType != null)
                barType.Dispose();
            barType = CreateBarType();
            List<KeyValuePair<BaseInst, TSCDescriptor[]>> insts;
            lock (watched)
            {
                insts = new List<KeyValuePair<BaseInst, TSCDescriptor[]>>(watched);
            }
            foreach (KeyValuePair<BaseInst, TSCDescriptor[]> w in insts)
                barType.StartWatching(w.Key, w.Value);
        }

        private void Enqueue(Action action)
        {
            if (isDisposed)
                return;
            BarQueue.Enqueue((sender, parms) => action(), this, null);
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public void Dispose()
        {
            if (isDisposed)
                return;
            isDisposed = true;
            newBarTimer.Dispose();
            // the bar type as it stands once an action the queue may be running is done
            BarQueue.EnqueueEvenIfDisposed((sender, parms) =>
            {
                if (barType != null)
                    barType.Dispose();
            }, this, null);
        }

        public override string ToString()
        {
            return "TimeSeriesCache[" + barWidth + ", " + barWindow + ", insts " + watched.Count + "]";
        }
    }
}
