using System;

namespace SelreVel.Core.API.TSC
{
    /// <summary>
    /// The width of the bars of a time series: a kind (minutes, days, weeks...) and a count of it, and for the
    /// price-unit charts (point and figure, Renko, Kagi, line break) their box size, reversal and method.
    /// </summary>
    public class BarWidthVal
    {
        public enum BarWidthType
        {
            TIME_AND_SALES, MINUTE, X_MINUTE, DAILY, WEEKLY, MONTHLY, QUARTERLY, YEARLY,
            EQUIVOL, EQUITICK, POINT_AND_FIGURE, RENKO, KAGI, LINE_BREAK,
            // the kinds that the charts' and studies' other names tell apart: hours, a custom width, range bars, a network chart
            BarHour, BarCustom, Ranges, Network,
            // the same kinds under the names that the studies and the chart adapter use
            Minute = MINUTE, BarMin = MINUTE, Minutes = X_MINUTE, BarIntraday = X_MINUTE, Day = DAILY, BarDay = DAILY,
            BarWeek = WEEKLY, BarMonth = MONTHLY, BarQuarter = QUARTERLY, BarYear = YEARLY
        }

        /// <summary>What the price-unit charts are built from: the closes of the bars, or their range, or daily bars.</summary>
        public enum PointAndFigureMethod
        {
            Close, Bar_Range, ATR, Close_PriceUnit, DAILY,
            CLOSE = Close
        }

        public static decimal DefaultBoxSize = 1m;
        public static PointAndFigureMethod DefaultPFMethod = PointAndFigureMethod.Close;
        public static int DefaultReversal = 3;
        public static int DefaultOpenPercent = 50;

        public static readonly BarWidthVal TimeAndSalesBarWidth = new BarWidthVal(BarWidthType.TIME_AND_SALES, 0);
        public static readonly BarWidthVal ZeroMinuteBarWidth = new BarWidthVal(BarWidthType.MINUTE, 0);
        public static readonly BarWidthVal OneMinuteBarWidth = new BarWidthVal(BarWidthType.MINUTE, 1);
        public static readonly BarWidthVal FiveMinuteBarWidth = new BarWidthVal(BarWidthType.MINUTE, 5);
        public static readonly BarWidthVal FifteenMinuteBarWidth = new BarWidthVal(BarWidthType.MINUTE, 15);
        public static readonly BarWidthVal XMinuteBarWidth = new BarWidthVal(BarWidthType.X_MINUTE, 1);
        public static readonly BarWidthVal DailyBarWidth = new BarWidthVal(BarWidthType.DAILY, 1);

        private static BarWidthVal defaultBarWidth = new BarWidthVal(BarWidthType.DAILY, 1);

        private readonly BarWidthType widthType;
        private readonly int barWidth;
        private PointAndFigureMethod pfMethod = DefaultPFMethod;
        private decimal pfBoxSize = DefaultBoxSize;
        private int pfReversal = DefaultReversal;
        private int openPercent = DefaultOpenPercent;

        public BarWidthVal(BarWidthType widthType, int barWidth)
        {
            this.widthType = widthType;
            this.barWidth = barWidth;
        }

        /// <summary>A price-unit bar width (point and figure, Renko, Kagi, line break) built from bars of the given time width.</summary>
        public BarWidthVal(BarWidthType widthType, int barWidth, PointAndFigureMethod pfMethod, decimal pfBoxSize, int pfReversal)
            : this(widthType, barWidth)
        {
            this.pfMethod = pfMethod;
            this.pfBoxSize = pfBoxSize;
            this.pfReversal = pfReversal;
        }

        /// <summary>The bar width that new charts start with.</summary>
        public static BarWidthVal DefaultBarWidth
        {
            get { return defaultBarWidth; }
        }

        public static void SetDefaultBarWidth(BarWidthType type, int width)
        {
            defaultBarWidth = new BarWidthVal(type, width);
        }

        public BarWidthType WidthType
        {
            get { return widthType; }
        }

        /// <summary>How many units of the width type a bar spans (minutes for intraday and price-unit charts).</summary>
        public int BarWidth
        {
            get { return barWidth; }
        }

        public PointAndFigureMethod PFMethod
        {
            get { return pfMethod; }
            set { pfMethod = value; }
        }

        public decimal PFBoxSize
        {
            get { return pfBoxSize; }
            set { pfBoxSize = value; }
        }

        public int PFReversal
        {
            get { return pfReversal; }
            set { pfReversal = value; }
        }

        /// <summary>The share of a box (in percent) that a Renko brick's open lies from its close.</summary>
        public int OpenPercent
        {
            get { return openPercent; }
            set { openPercent = value; }
        }

        /// <summary>Whether several ticks of one minute keep their own times (a tick count below the minute).</summary>
        public bool AllowTicksInMinute { get; set; }

        public bool isDaily
        {
            get
            {
                return widthType == BarWidthType.DAILY || widthType == BarWidthType.WEEKLY || widthType == BarWidthType.MONTHLY
                    || widthType == BarWidthType.QUARTERLY || widthType == BarWidthType.YEARLY;
            }
        }

        public bool IsIntraDay
        {
            get { return widthType == BarWidthType.MINUTE || widthType == BarWidthType.X_MINUTE; }
        }

        public bool IsZeroMinute
        {
            get { return (widthType == BarWidthType.MINUTE && barWidth == 0) || widthType == BarWidthType.TIME_AND_SALES; }
        }

        public bool IsPointAndFigure
        {
            get { return widthType == BarWidthType.POINT_AND_FIGURE; }
        }

        public bool IsRenko
        {
            get { return widthType == BarWidthType.RENKO; }
        }

        public bool IsKagi
        {
            get { return widthType == BarWidthType.KAGI; }
        }

        public bool IsLineBreak
        {
            get { return widthType == BarWidthType.LINE_BREAK; }
        }

        /// <summary>True when bars of this width can be built from bars of the given number of minutes.</summary>
        public bool IsMultiple(int minutes)
        {
            return IsIntraDay && barWidth > 0 && minutes > 0 && barWidth % minutes == 0;
        }

        public override bool Equals(object obj)
        {
            BarWidthVal other = obj as BarWidthVal;
            if (other == null)
                return false;
            if (other.widthType != widthType || other.barWidth != barWidth)
                return false;
            if (widthType == BarWidthType.POINT_AND_FIGURE || widthType == BarWidthType.RENKO
                || widthType == BarWidthType.KAGI || widthType == BarWidthType.LINE_BREAK)
            {
                return other.pfMethod == pfMethod && other.pfBoxSize == pfBoxSize && other.pfReversal == pfReversal
                    && other.openPercent == openPercent;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return ((int)widthType << 24) ^ barWidth;
        }

        public override string ToString()
        {
            string s = widthType + ":" + barWidth;
            if (widthType == BarWidthType.POINT_AND_FIGURE || widthType == BarWidthType.RENKO
                || widthType == BarWidthType.KAGI || widthType == BarWidthType.LINE_BREAK)
            {
                s += ", " + pfMethod + ", box " + pfBoxSize + ", rev " + pfReversal;
            }
            return s;
        }
    }
}
