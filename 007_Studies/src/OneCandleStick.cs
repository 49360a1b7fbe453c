/*
 * Measures the body and shadows of one open/high/low/close bar, and holds a per-bar signal result
 * and the ratio thresholds and pattern flags for a candlestick pattern setting. OneCandleStick
 * does all of its work in its constructor. OneCandleSignal starts with a zero signal and no
 * pattern of any kind.
 */
namespace SelreVel.Studies
{
    public class OneCandleStick
    {
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }

        public double BodyLength { get; private set; }
        public double CandleLength { get; private set; }
        public double UpperShadow { get; private set; }
        public double LowerShadow { get; private set; }
        public bool IsWhiteBody { get; private set; }
        public bool IsBlackBody { get; private set; }
        public bool IsValid { get; set; }

        public OneCandleStick(double open, double high, double low, double close)
        {
            // If any price is NaN, every measurement stays at zero and IsValid is false, so
            // callers must check IsValid before using the other values.
            if (double.IsNaN(open) || double.IsNaN(high) || double.IsNaN(low) || double.IsNaN(close))
            {
                IsValid = false;
                return;
            }

            IsValid = true;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            // Worked example: open 10, high 13, low 9, close 12 gives a body of 2, a candle length
            // of 4, and upper and lower shadows of 1 each.
            BodyLength = Open > Close ? Open - Close : Close - Open;
            CandleLength = High - Low;
            // Shadows run from the body's top, the larger of open and close, up to the high, and
            // from its bottom down to the low.
            UpperShadow = Open > Close ? (High - Open) : (High - Close);
            LowerShadow = Open > Close ? (Close - Low) : (Open - Low);
            // When open equals close, both IsWhiteBody and IsBlackBody are false.
            IsWhiteBody = Close > Open;
            IsBlackBody = Close < Open;
        }
    }

    public class OneCandleSignal
    {
        public int Signal { get; set; }
        public CandlestickPattern.BuySignalPattern BuyPattern { get; set; }
        public CandlestickPattern.SellSignalPattern SellPattern { get; set; }
        public CandlestickPattern.NeutralSignalPattern NeutralPattern { get; set; }

        public OneCandleSignal()
        {
            Signal = 0;
            BuyPattern = CandlestickPattern.BuySignalPattern.None;
            SellPattern = CandlestickPattern.SellSignalPattern.None;
            NeutralPattern = CandlestickPattern.NeutralSignalPattern.None;
        }
    }

    public class CandlestickPatternSetting
    {
        public double LongCandlePriceRatio { get; set; }
        public double LongCandleLengthRatio { get; set; }
        public double HammerRatio { get; set; }
        public double ShortShadowRatio { get; set; }
        public double StarRatio { get; set; }
        public double SpinningRatio { get; set; }
        public double SpinningUpperLowerShadowRatio { get; set; }

        public CandlestickPattern.BuySignalPattern BullishFlag { get; set; }
        public CandlestickPattern.SellSignalPattern BearishFlag { get; set; }
        public CandlestickPattern.NeutralSignalPattern NeutralFlag { get; set; }
    }
}
