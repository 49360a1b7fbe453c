/*
 * ChartExpression ties one instrument to the studies computed for it. It keeps the symbol,
 * description and derived titles in step with the instrument, and feeds realtime updates into its
 * StudyCache. MergeStudyCache then builds a fresh StudyCacheDynamic from the database series in
 * dbStudyCache plus the realtime bars in studyCache. Assigning a new Instrument resets the price,
 * clears studyCache, drops dbStudyCache and recalculates every study group, so a merge returns
 * null until a DbStudyCache is assigned again. Dispose detaches only the PriceChanged and
 * TitleChanged subscribers.
 */
namespace SelreVel.Charts.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using SelreVel.ApplicationModel;
    using SelreVel.Core.API.Instruments;
    using SelreVel.Core.API.Price;
    using SelreVel.Core.API.TimeAndSales;
    using SelreVel.Core.API.TSC;
    using SelreVel.Studies;
    using SelreVel.Windows.Media;

    /// <summary>
    /// Represents a chart.
    /// </summary>
    public class ChartExpression : Model, IDisposable
    {
        private IInstrument instrument;
        private ThemeColor color;
        private bool useColor;
        private bool isFormula;
        private InstState state;
        /// <summary>
        /// Starts as Gap and is set back to Gap directly, without raising PriceChanged, whenever
        /// the instrument changes.
        /// </summary>
        private AspenPrice price = AspenPrice.Gap;
        private AspenScale scale = AspenScale.AspenScaleInteger;
        private string symbol = string.Empty;
        private string description = string.Empty;
        private string longTitle = string.Empty;
        private string shortTitle = string.Empty;
        private string notFoundReason = "";
        /// <summary>
        /// Created once and never replaced; a new instrument clears it in place, so code holding
        /// the StudyCache property keeps seeing the live cache.
        /// </summary>
        private StudyCache studyCache = new SelreVel.Studies.StudyCache();
        /// <summary>
        /// Set by MergeStudyCache to the time of the bar at the layer's current index; it marks
        /// where database data stops and realtime data takes over.
        /// </summary>
        private DateTime rtRefDateTime = DateTime.MinValue;
        /// <summary>
        /// Set to null when the instrument changes, and MergeStudyCache returns null while it is
        /// null.
        /// </summary>
        private global::SQLiteEntity.DbStudyCache dbStudyCache = new global::SQLiteEntity.DbStudyCache(false, false);
        private StudyGroupCollection studyGroups = new StudyGroupCollection();

        /// <summary>
        /// Initializes a new instance of the ChartExpression class.
        /// </summary>
        public ChartExpression()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ChartExpression class.
        /// </summary>
        /// <param name="inst"><see cref="IInstrument"/> for the chart.</param>
        public ChartExpression(IInstrument inst)
        {
            // inst must not be null because Symbol and Description are read from it. The fields
            // are written directly, so no Symbol or Description PropertyChanged is raised; only
            // BuildTitles raises TitleChanged once.
            this.instrument = inst;
            this.symbol = inst.Symbol;
            this.description = inst.Description;
            this.BuildTitles();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the value of the property has changed and ChartExpression required to recalculated.
        /// </summary>
        public bool NeedCalculate { get; set; }

        public InstState State
        {
            get { return state; }
            set { state = value; }
        }

        public string NotFoundReason
        {
            get { return notFoundReason; }
            set { notFoundReason = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="IInstrument"/> for the chart.
        /// </summary>
        public IInstrument Instrument
        {
            get { return this.instrument; }
            set
            {
                // Assigning the instrument that is already set does nothing, so the caches and
                // titles survive a repeated assignment.
                if (this.instrument != value)
                {
                    this.instrument = value;
                    this.price = AspenPrice.Gap;

                    if (this.instrument != null)
                    {
                        // Going through the setters raises PropertyChanged and rebuilds titles for
                        // each value that differs, so together with the call at the end the titles
                        // can be rebuilt up to three times.
                        Symbol = this.instrument.Symbol;
                        Description = this.instrument.Description;
                    }
                    else
                    {
                        // With no instrument the symbol and description become null; BuildTitles
                        // handles null and falls back as if both were empty.
                        this.isFormula = false;
                        Symbol = null;
                        Description = null;
                    }

                    // The cache is cleared before the study groups recalculate, so they compute
                    // against an empty cache rather than the old instrument's bars.
                    this.studyCache.Clear();
                    this.dbStudyCache = null;

                    foreach (var sg in this.studyGroups)
                    {
                        sg.Calculate(this.studyCache);
                    }

                    this.BuildTitles();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the ChartExpression is valid.
        /// </summary>
        public bool IsValid
        {
            // Only the presence of an instrument counts; an empty symbol or a failed lookup still
            // reads as valid.
            get { return this.instrument != null; }
        }

        /// <summary>
        /// Gets the collection of studies for the chart.
        /// </summary>
        public StudyGroupCollection StudyGroups
        {
            get { return this.studyGroups; }
        }

        /// <summary>
        /// Gets the calculated values for the studies.
        /// </summary>
        public StudyCache StudyCache
        {
            get { return studyCache; }
        }

        /// <summary>
        /// Gets or sets the last datetime (center time of Bar) of rt data for the chart.
        /// </summary>
        public DateTime RTRefDateTime
        {
            get { return rtRefDateTime; }
            set { rtRefDateTime = value; }
        }

        /// <summary>
        /// Gets or sets the database cache values for the instrument.
        /// </summary>
        public global::SQLiteEntity.DbStudyCache DbStudyCache
        {
            get { return this.dbStudyCache; }
            set { this.dbStudyCache = value; }
        }

        /// <summary>
        /// Releases all resources used by the ChartExpression.
        /// </summary>
        public void Dispose()
        {
            // ScaleChanged subscribers and both caches are left untouched.
            PriceChanged = null;
            TitleChanged = null;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the ThemeColor for the chart.
        /// </summary>
        public ThemeColor Color
        {
            get { return this.color; }
            set
            {
                this.color = value;
                // The colour is pushed to the study groups so their lines are drawn in the chart's
                // display colour.
                this.studyGroups.DisplayColor = value;
            }
        }

        public bool UseColor
        {
            get { return this.useColor; }
            set
            {
                this.useColor = value;
                this.studyGroups.UseDisplayColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the symbol of chart.
        /// </summary>
        public string Symbol
        {
            get { return this.symbol; }
            set
            {
                // String inequality compares text, so assigning an equal string raises no event
                // and does not rebuild the titles.
                if (this.symbol != value)
                {
                    this.symbol = value;
                    RaisePropertyChanged("Symbol");
                    this.BuildTitles();
                }
            }
        }

        /// <summary>
        /// Gets or sets the description of chart.
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    RaisePropertyChanged("Description");
                    this.BuildTitles();
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="AspenScale"/> of chart.
        /// </summary>
        public AspenScale Scale
        {
            get { return this.scale; }
            set
            {
                // ScaleChanged fires only on a real change.
                if (this.scale != value)
                {
                    this.scale = value;
                    this.OnScaleChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when the scale of the chart changes.
        /// </summary>
        public event EventHandler ScaleChanged;

        void OnScaleChanged(EventArgs e)
        {
            if (this.ScaleChanged != null)
            {
                this.ScaleChanged(this, e);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="AspenPrice"/> of chart.
        /// </summary>
        public AspenPrice Price
        {
            get { return this.price; }
            set
            {
                if (this.price != value)
                {
                    this.price = value;
                    OnPriceChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when the price of the chart changes.
        /// </summary>
        public event EventHandler PriceChanged;

        void OnPriceChanged(EventArgs e)
        {
            if (this.PriceChanged != null)
            {
                this.PriceChanged(this, e);
            }
        }

        /// <summary>
        /// Gets the long title of chart.
        /// </summary>
        public string LongTitle
        {
            get { return this.longTitle; }
        }

        /// <summary>
        /// Gets the short title of chart.
        /// </summary>
        public string ShortTitle
        {
            get { return this.shortTitle; }
        }

        internal void BuildTitles()
        {
            var sb = new StringBuilder();
            // The description falls back to the symbol when it is null or empty. For example,
            // description "Gold" and symbol "GC" give the long title "Gold (GC)" and the short
            // title "GC".
            var desc = this.description != null && this.description.Length > 0 ? this.description : this.symbol;
            var hasSym = this.symbol != null && this.symbol.Length > 0;
            var paren = false;
            sb.Append(desc);

            // Parentheses are opened only when text is already in the builder, so with no
            // description and no symbol the long title ends up empty.
            if (sb.Length > 0 && hasSym)
            {
                paren = true;
                sb.Append(" (");
            }

            if (hasSym)
            {
                sb.Append(this.symbol);
                if (paren)
                {
                    sb.Append(')');
                }
            }

            this.longTitle = sb.ToString();

            // Without a symbol the short title is the description cut to 8 characters, so "Gold
            // Futures Index" gives "Gold Fut". If both are empty, shortTitle keeps its previous
            // value.
            if (hasSym)
            {
                this.shortTitle = this.symbol;
            }
            else if (desc != null && desc.Length > 0)
            {
                if (desc.Length <= 8) this.shortTitle = desc;
                else this.shortTitle = desc.Substring(0, 8);
            }

            // Raised on every rebuild, even when neither title changed.
            OnTitleChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the titles of the chart are rebuilt.
        /// </summary>
        public event EventHandler TitleChanged;

        void OnTitleChanged(EventArgs e)
        {
            if (this.TitleChanged != null)
            {
                this.TitleChanged(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Updates the values for the chart.
        /// </summary>
        /// <param name="update">An <see cref="InstUpdate"/> describing the update.</param>
        /// <param name="e">The <see cref="DataEventArgs"/> describing the data.</param>
        /// <returns>The index of the latest bar.</returns>
        public int Update(InstUpdate update, DataEventArgs e)
        {
            // int.MaxValue signals that the update is not for this chart's instrument, or that
            // there is no instrument. Otherwise the cache is recalculated and its current bar
            // index returned; the study groups are not recalculated here.
            if (this.instrument == null || !this.instrument.Equals(update.Instrument))
            {
                return int.MaxValue;
            }

            this.studyCache.Calculate(update, e);

            return this.studyCache.CurBar;
        }

        public int Update(TimeAndSalesEventArgs e)
        {
            // Unlike the other overload, this does not check the instrument against the event. It
            // recalculates every study group after the cache so they see the new bar.
            this.studyCache.Calculate(this.Instrument, e);

            foreach (var sg in this.studyGroups)
            {
                sg.Calculate(this.studyCache);
            }

            return this.studyCache.CurBar;
        }

        /// <summary>
        /// Merge static DB data with realtime data.
        /// </summary>
        /// <param name="layerCurbar">Index of last instrument data used in chart layer</param>
        /// <returns>Merged data</returns>
        public StudyCache MergeStudyCache(int layerCurbar)
        {
            // for WPF, dbStudyCache may not be loaded.
            if (this.dbStudyCache == null) return null;

            // Starts as a copy built from the realtime cache, but its data series are cleared and
            // replaced with the database series below.
            StudyCacheDynamic mergedStudyCache = new StudyCacheDynamic(this.studyCache);

            try
            {
                mergedStudyCache.ClearDataSeries();
                // The open-interest slot takes the database OpenInterestSeries for futures and
                // ValueSeries otherwise. The ATO slot takes VolumeSeries for IX instruments. A
                // null instrument or any other exception inside the try is caught, and the partly
                // built cache is returned.
                mergedStudyCache.CloneAllSeries(
                    this.dbStudyCache.HighSeries,
                    this.dbStudyCache.LowSeries,
                    this.dbStudyCache.OpenSeries,
                    this.dbStudyCache.CloseSeries,
                    this.dbStudyCache.VolumeSeries,
                    this.dbStudyCache.TimeSeries,
                    this.dbStudyCache.ValueSeries,
                    (instrument.InstData.InstType == InstrumentType.FUTURE) ? this.dbStudyCache.OpenInterestSeries : this.dbStudyCache.ValueSeries,
                    this.dbStudyCache.BuyVolumeSeries,
                    this.dbStudyCache.SellVolumeSeries,
                    (instrument.InstData.InstType == InstrumentType.IX) ? this.dbStudyCache.VolumeSeries : this.dbStudyCache.ATOVolume,
                    this.dbStudyCache.LastTimeUpdate);

                mergedStudyCache.ActualBarBacks = this.dbStudyCache.ActualBarBacks;   //for wpf

                // Without realtime times the result is only the database data.
                if (this.studyCache.TimeSeries != null)
                {
                    // layerCurbar must index into the realtime TimeSeries; if it is out of range,
                    // the exception is caught and the result holds database data only.
                    this.rtRefDateTime = this.studyCache.TimeSeries[layerCurbar];

                    // These lists are copies, so filling their NaN entries from database values
                    // below does not change studyCache.
                    List<double> OpenInterestSeries = null;
                    List<double> BuyVolumeSeries = null;
                    List<double> SellVolumeSeries = null;
                    List<double> ATOVolumeSeries = null;

                    if (this.studyCache.OpenInterestSeries != null)
                    {
                        OpenInterestSeries = new List<double>(this.studyCache.OpenInterestSeries);
                    }

                    if (this.studyCache.BuyVolumeSeries != null)
                    {
                        BuyVolumeSeries = new List<double>(this.studyCache.BuyVolumeSeries);
                    }

                    if (this.studyCache.SellVolumeSeries != null)
                    {
                        SellVolumeSeries = new List<double>(this.studyCache.SellVolumeSeries);
                    }

                    if (this.studyCache.ATOVolumeSeries != null)
                    {
                        // For IX instruments the ATO values come from the realtime volume,
                        // matching how the database slot was loaded.
                        if (this.instrument.InstData.InstType == InstrumentType.IX)
                        {
                            ATOVolumeSeries = new List<double>(this.studyCache.VolumeSeries);
                        }
                        else
                        {
                            ATOVolumeSeries = new List<double>(this.studyCache.ATOVolumeSeries);
                        }
                    }

                    //1)Remove the timeSeries from mergedStudyCache.TimeSeries which less than or equal to this.rtRefDateTime
                    //Rational: This rt data will be recaculated in next loop;
                    for (int i = 0; i <= layerCurbar; i++)
                    {
                        // For each realtime bar up to layerCurbar, the first database row with the
                        // same time is dropped so the realtime bar replaces it. Before that, NaN
                        // auxiliary realtime values are filled from that row. For example, a 10:00
                        // realtime bar with NaN buy volume and a database 10:00 row at index 57
                        // with buy volume 1200 ends up with 1200, and row 57 is removed from every
                        // series.
                        DateTime dtt = this.studyCache.TimeSeries[i];
                        int inDBIndex = mergedStudyCache.TimeSeries.IndexOf(dtt);
                        if (inDBIndex >= 0)
                        {
                            //don't let rt data run over its historical data for any compare period
                            mergedStudyCache.TimeSeries.RemoveAt(inDBIndex);

                            // When the matching time lies beyond the end of OpenSeries, only the
                            // time entry is removed.
                            if (inDBIndex < mergedStudyCache.OpenSeries.Count)
                            {
                                if (OpenInterestSeries != null && OpenInterestSeries.Count > i && Double.IsNaN(OpenInterestSeries[i]))
                                {
                                    // The database value for non-futures comes from ValueSeries,
                                    // because that series was loaded into both slots.
                                    OpenInterestSeries[i] = (this.instrument.InstData.InstType == InstrumentType.FUTURE) ? mergedStudyCache.OpenInterestSeries[inDBIndex] : mergedStudyCache.ValueSeries[inDBIndex];
                                }

                                if (BuyVolumeSeries != null && BuyVolumeSeries.Count > i && Double.IsNaN(BuyVolumeSeries[i]))
                                {
                                    BuyVolumeSeries[i] = mergedStudyCache.BuyVolumeSeries[inDBIndex];
                                }

                                if (SellVolumeSeries != null && SellVolumeSeries.Count > i && Double.IsNaN(SellVolumeSeries[i]))
                                {
                                    SellVolumeSeries[i] = mergedStudyCache.SellVolumeSeries[inDBIndex];
                                }

                                if (ATOVolumeSeries != null && ATOVolumeSeries.Count > i && Double.IsNaN(ATOVolumeSeries[i]))
                                {
                                    ATOVolumeSeries[i] = (this.instrument.InstData.InstType == InstrumentType.IX) ? mergedStudyCache.VolumeSeries[inDBIndex] : mergedStudyCache.ATOVolumeSeries[inDBIndex];
                                }

                                //always set rt data to mergedStudyCache
                                mergedStudyCache.HighSeries.RemoveAt(inDBIndex);
                                mergedStudyCache.LowSeries.RemoveAt(inDBIndex);
                                mergedStudyCache.OpenSeries.RemoveAt(inDBIndex);
                                mergedStudyCache.CloseSeries.RemoveAt(inDBIndex);
                                mergedStudyCache.VolumeSeries.RemoveAt(inDBIndex);
                                mergedStudyCache.OpenInterestSeries.RemoveAt(inDBIndex);
                                mergedStudyCache.ValueSeries.RemoveAt(inDBIndex);
                                mergedStudyCache.BuyVolumeSeries.RemoveAt(inDBIndex);
                                mergedStudyCache.SellVolumeSeries.RemoveAt(inDBIndex);
                                mergedStudyCache.ATOVolumeSeries.RemoveAt(inDBIndex);
                            }
                        }
                    }

                    // When the bar window shows bars forward, the last realtime bar is copied even
                    // if its open is NaN.
                    int barForward = studyCache.BarWindow.BarsForward;
                    bool isBarForward = (barForward != 0);

                    // This is the last database time left after the removals above, or MinValue
                    // when none remain.
                    DateTime dbLastTime = (mergedStudyCache.TimeSeries.Count > 0) ? mergedStudyCache.TimeSeries.Last() : DateTime.MinValue;  //added for computing delayed ct
                    //2) Realtime data are copied from temp range this.studyCache to mergedStudyCache starting from 'this.rtRefDateTime'  
                    for (int j = 0; j <= layerCurbar; j++)
                    {
                        // Each realtime bar up to layerCurbar is appended in one of three ways. A
                        // full row is appended when its open is a number, or when it is the last
                        // bar with bars forward. Only the time is appended when its open is NaN
                        // and there are no bars forward, or when OpenSeries has no entry at j.
                        // Otherwise nothing is appended.
                        bool simpleCopyBack = false;
                        if (this.studyCache.OpenSeries.Count > j)
                        {
                            bool acceptOpenTime = true;
                            if (dbStudyCache.Delay || dbStudyCache.Snapshot)
                            {
                                // For delayed or snapshot database data, a NaN-open bar strictly
                                // between the last database time and rtRefDateTime is skipped
                                // entirely, time included.
                                if (this.studyCache.IsLessThanThirtyMinute)
                                {
                                    DateTime dt = this.studyCache.TimeSeries[j];
                                    if ((double.IsNaN(this.studyCache.OpenSeries[j])) && (dt > dbLastTime) && (dt < this.rtRefDateTime))
                                    {
                                        acceptOpenTime = false;   // don't display computed bar with cached db data
                                    }
                                }
                            }

                            if (acceptOpenTime)
                            {
                                if (!Double.IsNaN(this.studyCache.OpenSeries[j]) || (isBarForward && j == layerCurbar))
                                {
                                    mergedStudyCache.HighSeries.Add(this.studyCache.HighSeries[j]);
                                    mergedStudyCache.LowSeries.Add(this.studyCache.LowSeries[j]);
                                    mergedStudyCache.OpenSeries.Add(this.studyCache.OpenSeries[j]);
                                    mergedStudyCache.CloseSeries.Add(this.studyCache.CloseSeries[j]);
                                    mergedStudyCache.TimeSeries.Add(this.studyCache.TimeSeries[j]);

                                    // A missing or short auxiliary series contributes NaN, so
                                    // every data series grows by exactly one per full row.
                                    mergedStudyCache.VolumeSeries.Add((this.studyCache.VolumeSeries != null && this.studyCache.VolumeSeries.Count > j) ? this.studyCache.VolumeSeries[j] : double.NaN);
                                    double oiVal = (OpenInterestSeries != null && OpenInterestSeries.Count > j) ? OpenInterestSeries[j] : double.NaN;
                                    mergedStudyCache.OpenInterestSeries.Add(oiVal);
                                    mergedStudyCache.BuyVolumeSeries.Add((BuyVolumeSeries != null && BuyVolumeSeries.Count > j) ? BuyVolumeSeries[j] : double.NaN);
                                    mergedStudyCache.SellVolumeSeries.Add((SellVolumeSeries != null && SellVolumeSeries.Count > j) ? SellVolumeSeries[j] : double.NaN);
                                    mergedStudyCache.ATOVolumeSeries.Add((ATOVolumeSeries != null && ATOVolumeSeries.Count > j) ? ATOVolumeSeries[j] : double.NaN);
                                    // Mirrors the swap used when loading database data:
                                    // non-futures store the open-interest value in ValueSeries,
                                    // while futures take the realtime ValueSeries.
                                    mergedStudyCache.ValueSeries.Add((this.instrument.InstData.InstType != InstrumentType.FUTURE) ? oiVal : ((this.studyCache.ValueSeries != null && this.studyCache.ValueSeries.Count > j) ? this.studyCache.ValueSeries[j] : double.NaN));
                                }
                                else if (!isBarForward)
                                {
                                    simpleCopyBack = true;   //only keep time
                                }
                            }
                        }
                        else
                        {
                            simpleCopyBack = true;   //only keep time
                        }

                        if (simpleCopyBack)
                        {
                            // Time-only rows make TimeSeries longer than the price series from
                            // this point on.
                            mergedStudyCache.TimeSeries.Add(this.studyCache.TimeSeries[j]);
                        }
                    }

                    //3) barBacks for mcache data and rtDatas
                    int temp = barForward - layerCurbar;

                    // Every time after layerCurbar is appended, but NaN rows are added only for
                    // the first barForward minus layerCurbar of them. For example, 10 times,
                    // layerCurbar 7 and barForward 10 give temp 3, so times 8 and 9 each get a NaN
                    // row. With barForward 5, temp is -2 and only the times are added.
                    for (int y = layerCurbar + 1; y < this.studyCache.TimeSeries.Count; y++)
                    {
                        mergedStudyCache.TimeSeries.Add(this.studyCache.TimeSeries[y]);

                        if (temp > 0)
                        {
                            mergedStudyCache.HighSeries.Add(double.NaN);
                            mergedStudyCache.LowSeries.Add(double.NaN);
                            mergedStudyCache.OpenSeries.Add(double.NaN);
                            mergedStudyCache.CloseSeries.Add(double.NaN);
                            mergedStudyCache.VolumeSeries.Add(double.NaN);
                            mergedStudyCache.OpenInterestSeries.Add(double.NaN);
                            mergedStudyCache.BuyVolumeSeries.Add(double.NaN);
                            mergedStudyCache.SellVolumeSeries.Add(double.NaN);
                            mergedStudyCache.ATOVolumeSeries.Add(double.NaN);
                            mergedStudyCache.ValueSeries.Add(double.NaN);

                            temp--;
                        }
                    }

                    mergedStudyCache.RealTimeDateTime = this.rtRefDateTime;
                    // Returns -1 when the bar at rtRefDateTime was skipped and never appended.
                    mergedStudyCache.RealtimeCurBar = mergedStudyCache.TimeSeries.IndexOf(this.rtRefDateTime);
                }  //if(this.studyCache.TimeSeries != null)
            }
            catch (Exception)
            {
            }

            // Also reached after a swallowed exception, so callers can receive a partly merged
            // cache.
            return mergedStudyCache;
        }  //MergeStudyCache
    }
}
