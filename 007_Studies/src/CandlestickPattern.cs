/*
 * Scans a candle series for reversal and indecision patterns and returns one signal slot per
 * candle. The constructor stores the candles, a parallel per-candle trend list and a settings
 * object holding thresholds and enabled-pattern bitmasks. GetSignal walks the candles and runs the
 * bearish detectors where the trend is up and the bullish ones where it is down. It runs the
 * neutral ones at every bar after the leading sideways run. Shape predicates such as IsHammer,
 * IsStar and the gap tests feed those detectors, and the Add*Signal helpers grow the list on
 * demand and keep the first signal written at each index.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SelreVel.Studies
{
    public class CandlestickPattern
    {
        /// <summary>
        /// Indexed in step with candleList: GetSignal reads trendList[i] for every candle index i,
        /// so it must be at least as long as candleList.
        /// </summary>
        IList<OneCandleStick> candleList;
        IList<TrendDetection.Trend> trendList;
        CandlestickPatternSetting setting;

        /// <summary>
        /// Maps one pattern to a short chart label, where \n splits it over two lines; combined or
        /// other values fall back to the enum's own ToString text.
        /// </summary>
        public static string EnumValue(BuySignalPattern e)
        {
            switch (e)
            {
                case BuySignalPattern.Hammer:
                    return "Hammer";
                case BuySignalPattern.InvertedHammer:
                    return "Inv\nHammer";
                case BuySignalPattern.BullishEngulfing:
                    return "Bull\nEngulf";
                case BuySignalPattern.PiercingLine:
                    return "Piercing";
                case BuySignalPattern.MorningStar:
                    return "Morn\nStar";
                case BuySignalPattern.ThreeWhiteSoldiers:
                    return "3 White\nSoldiers";
                default:
                    return e.ToString();
            }
        }

        /// <summary>
        /// Label mapping for bearish patterns, using the same two-line convention and ToString
        /// fallback.
        /// </summary>
        public static string EnumValue(SellSignalPattern e)
        {
            switch (e)
            {
                case SellSignalPattern.Hangman:
                    return "Hang\nMan";
                case SellSignalPattern.ShootingStar:
                    return "Shoot\nStar";
                case SellSignalPattern.BearishEngulfing:
                    return "Bear\nEngulf";
                case SellSignalPattern.DarkCloudCover:
                    return "Dark\nCloud";
                case SellSignalPattern.EveningStar:
                    return "EV\nStar";
                case SellSignalPattern.ThreeBlackCrows:
                    return "3 Black\nCrows";
                default:
                    return e.ToString();
            }
        }

        /// <summary>
        /// Label mapping for neutral patterns, using the same two-line convention and ToString
        /// fallback.
        /// </summary>
        public static string EnumValue(NeutralSignalPattern e)
        {
            switch (e)
            {
                case NeutralSignalPattern.Doji:
                    return "Doji";
                case NeutralSignalPattern.SpinningTop:
                    return "Spin\nTop";
                default:
                    return e.ToString();
            }
        }

        public CandlestickPattern(IList<OneCandleStick> candleList, IList<TrendDetection.Trend> trendList, CandlestickPatternSetting setting)
        {
            this.candleList = candleList;
            this.trendList = trendList;
            this.setting = setting;
        }

        /// <summary>
        /// Returns null when any input is missing or empty. Leading Sideway bars get null
        /// placeholders so list indexes match candle indexes before detection starts. Detectors can
        /// write ahead at curIdx+1 to curIdx+3, and the final loop pads with nulls up to the candle
        /// count. Because the Add*Signal helpers never overwrite, a pattern recorded earlier in the
        /// scan wins over a later one on the same bar, and a reversal found at curIdx beats a
        /// neutral signal there.
        /// </summary>
        public IList<OneCandleSignal> GetSignal()
        {
            if (candleList == null || candleList.Count == 0 || trendList == null || trendList.Count == 0 || setting == null)
            {
                return null;
            }

            List<OneCandleSignal> signalList = new List<OneCandleSignal>();

            int start = 0;
            // If every trend is Sideway, this loop fills the list with nulls and the detection
            // loop does not run.
            while (start < trendList.Count && trendList[start].Equals(TrendDetection.Trend.Sideway))
            {
                signalList.Add(null);
                start++;
            }

            int cnt = candleList.Count;

            for (int curIdx = start; curIdx < cnt; curIdx++)
            {
                // Sideway bars after the leading run get only the neutral checks.
                if (trendList[curIdx].Equals(TrendDetection.Trend.UpTrend))
                {
                    BearishReversalPattern(curIdx, signalList);
                }
                else if (trendList[curIdx].Equals(TrendDetection.Trend.DownTrend))
                {
                    BullishReversalPattern(curIdx, signalList);
                }

                NeutralPattern(curIdx, signalList);
            }

            for (; signalList.Count < cnt; )
            {
                signalList.Add(null);
            }

            return signalList;
        }

        /// <summary>
        /// A candle is long when its body is large both against its close and against its full
        /// range. For example, body 2, close 100 and range 3 give 0.02 and about 0.67, each
        /// compared with its own threshold.
        /// </summary>
        bool IsLongCandle(OneCandleStick candle)
        {
            bool result = false;
            if (candle.BodyLength / candle.Close > setting.LongCandlePriceRatio
                && candle.BodyLength / candle.CandleLength > setting.LongCandleLengthRatio)
            {
                result = true;
            }

            return result;
        }

        // INDICATOR DETECTION
        // This algorithm can also be used to be a hangman candle.
        // It depends on the former prices and where does place on that pricerange.
        bool IsHammer(OneCandleStick candle)
        {
            bool result = false;

            // Requires a real body and a lower shadow, a body small relative to that shadow, and a
            // short upper shadow. For example, body 1, lower shadow 3, upper shadow 0.2 and range
            // 4.2 give 0.33 and about 0.05. That is a hammer when HammerRatio exceeds 0.33 and
            // ShortShadowRatio exceeds 0.05. BearishReversalPattern uses the same shape for the
            // hanging man.
            if (candle.BodyLength > 0
                && candle.LowerShadow > 0
                && ((candle.BodyLength / candle.LowerShadow) < setting.HammerRatio)
                && (candle.UpperShadow / candle.CandleLength) < setting.ShortShadowRatio)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Mirrors IsHammer with the upper and lower shadows swapped; BullishReversalPattern also
        /// uses it for the inverted hammer.
        /// </summary>
        bool IsShootingStar(OneCandleStick candle)
        {
            bool result = false;

            if (candle.BodyLength > 0
                && candle.UpperShadow > 0
                && ((candle.BodyLength / candle.UpperShadow) < setting.HammerRatio)
                && (candle.LowerShadow / candle.CandleLength) < setting.ShortShadowRatio)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Measures the body and each shadow against the low price, so the test scales with the
        /// price level. A small body is still rejected if either shadow reaches StarRatio of the
        /// low.
        /// </summary>
        bool IsStar(OneCandleStick candle)
        {
            bool result = false;
            if (candle.BodyLength > 0 && (candle.BodyLength / candle.Low) < setting.StarRatio)
            {
                result = true;
                if (candle.UpperShadow > 0 && (candle.UpperShadow / candle.Low) >= setting.StarRatio)
                {
                    result = false;
                }

                if (candle.LowerShadow > 0 && (candle.LowerShadow / candle.Low) >= setting.StarRatio)
                {
                    result = false;
                }
            }

            return result;
        }

        // Neutral
        bool IsDoji(OneCandleStick candle)
        {
            // Only an exactly zero body counts, and a candle with no range at all is excluded.
            return candle.BodyLength == 0 && candle.CandleLength > 0;
        }

        bool IsSpinning(OneCandleStick candle)
        {
            // Needs both shadows, a body small against the range, and shadows of similar length.
            // The shorter shadow over the longer must exceed SpinningUpperLowerShadowRatio; for
            // example, shadows 1 and 2 give 0.5. Equal shadows take the else branch and give 1.
            bool result = false;

            if (candle.BodyLength > 0
                && candle.UpperShadow > 0
                && candle.LowerShadow > 0
                && (candle.BodyLength / candle.CandleLength) < setting.SpinningRatio)
            {
                if (candle.UpperShadow > candle.LowerShadow)
                {
                    if (candle.LowerShadow / candle.UpperShadow > setting.SpinningUpperLowerShadowRatio)
                    {
                        result = true;
                    }
                }
                else
                {
                    if (candle.UpperShadow / candle.LowerShadow > setting.SpinningUpperLowerShadowRatio)
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        bool IsBeltHold(OneCandleStick candle)
        {
            // Matches a long candle that opens at one extreme with a short shadow at the other: a
            // white candle opens at its low, a black one at its high.
            bool result = false;
            if (IsLongCandle(candle))
            {
                if (candle.IsWhiteBody)
                {
                    if (candle.Open == candle.Low && candle.UpperShadow > 0 && (candle.UpperShadow / candle.CandleLength) < setting.ShortShadowRatio)
                    {
                        result = true;
                    }
                }
                else if (candle.Open == candle.High && candle.LowerShadow > 0 && (candle.LowerShadow / candle.CandleLength) < setting.ShortShadowRatio)
                {
                    result = true;
                }
            }

            return result;
        }

        // Detection within candles
        // Entire body gap detects white candle followed by a black star candle and vice versa.
        bool IsDownsideGap(OneCandleStick nextStick, OneCandleStick curStick, bool entireBodyGap)
        {
            // The bottom of curStick's body is its Open when white and its Close when black. With
            // entireBodyGap, both the open and the close of nextStick must lie below it; otherwise
            // only nextStick's open must. For example, white 10→12 followed by 9.5→9.8 gaps down
            // either way.
            if (curStick.IsWhiteBody)
            {
                if (entireBodyGap)
                {
                    if (nextStick.Open < curStick.Open && nextStick.Close < curStick.Open)
                    {
                        return true;
                    }
                }
                else if (nextStick.Open < curStick.Open)
                {
                    return true;
                }
            }
            else if (entireBodyGap)
            {
                if (nextStick.Open < curStick.Close && nextStick.Close < curStick.Close)
                {
                    return true;
                }
            }
            else if (nextStick.Open < curStick.Close)
            {
                return true;
            }

            return false;
        }

        bool IsUpsideGap(OneCandleStick nextStick, OneCandleStick curStick, bool entireBodyGap)
        {
            // Uses the top of curStick's body (Close when white, Open when black) as the level
            // nextStick must open above, and also close above when entireBodyGap is set.
            if (curStick.IsWhiteBody)
            {
                if (entireBodyGap)
                {
                    if (nextStick.Open > curStick.Close && nextStick.Close > curStick.Close)
                    {
                        return true;
                    }
                }
                else if (nextStick.Open > curStick.Close)
                {
                    return true;
                }
            }
            else if (entireBodyGap)
            {
                if (nextStick.Open > curStick.Open && nextStick.Close > curStick.Open)
                {
                    return true;
                }
            }
            else if (nextStick.Open > curStick.Open)
            {
                return true;
            }

            return false;
        }

        // Detection between candles
        bool IsDownsideShadowGap(OneCandleStick nextStick, OneCandleStick curStick)
        {
            // Compares full ranges, not bodies: true only when nextStick's high stays below
            // curStick's low.
            return curStick.Low > nextStick.High;
        }

        bool IsUpsideShadowGap(OneCandleStick nextStick, OneCandleStick curStick)
        {
            // True only when nextStick's whole range, low included, sits above curStick's high.
            return curStick.High < nextStick.Low;
        }

        bool IsWeakCandle(OneCandleStick curStick, OneCandleStick refStick)
        {
            bool result = false;

            // Weak means a body under half the reference body, plus at least one shadow at least
            // as long as that body.
            if (curStick.BodyLength < refStick.BodyLength / 2)
            {
                if ((curStick.LowerShadow > 0 && curStick.LowerShadow >= curStick.BodyLength)
                    || (curStick.UpperShadow > 0 && curStick.UpperShadow >= curStick.BodyLength))
                {
                    result = true;
                }
            }

            return result;
        }

        // The Size diferrence should be less than 25% to be the same...
        bool IsSameSize(double size1, double size2)
        {
            // Divides the difference by the smaller size: 10 and 12 give 2/10 = 0.2, so they count
            // as the same size; 10 and 13 give 0.3, so they do not. Equal sizes return true.
            double PERCENT = 0.25;
            double diff = size1 - size2;
            if (diff > 0)
            {
                return (diff / size2) < PERCENT;
            }
            else if (diff < 0)
            {
                return (-diff / size1) < PERCENT;
            }

            return true;
        }

        // Body in range
        bool IsBodyInRange(OneCandleStick candle, double high, double low)
        {
            // The bounds are strict and apply to the body only, so shadows may extend past high
            // and low.
            if (candle.IsWhiteBody)
            {
                return low < candle.Open && candle.Close < high;
            }
            else
            {
                return low < candle.Close && candle.Open < high;
            }
        }


        void AddNeutralSignal(List<OneCandleSignal> signalList, int idx, NeutralSignalPattern pattern)
        {
            // Pads with nulls up to idx so signals can be written ahead of the scan position.
            for (int i = signalList.Count; i <= idx; i++)
            {
                signalList.Add(null);
            }

            // An existing signal at idx is kept, so the first pattern recorded on a bar wins.
            if (signalList[idx] == null)
            {
                OneCandleSignal signal = new OneCandleSignal();
                signal.Signal = 0;
                signal.NeutralPattern = pattern;
                signalList[idx] = signal;
            }
        }

        /// <summary>
        /// Bullish counterpart, storing signal code 1 with the buy pattern.
        /// </summary>
        void AddBullishSignal(List<OneCandleSignal> signalList, int idx, BuySignalPattern pattern)
        {
            for (int i = signalList.Count; i <= idx; i++)
            {
                signalList.Add(null);
            }

            if (signalList[idx] == null)
            {
                OneCandleSignal signal = new OneCandleSignal();
                signal.Signal = 1;
                signal.BuyPattern = pattern;
                signalList[idx] = signal;
            }
        }

        /// <summary>
        /// Bearish counterpart, storing signal code -1 with the sell pattern.
        /// </summary>
        void AddBearishSignal(List<OneCandleSignal> signalList, int idx, SellSignalPattern pattern)
        {
            for (int i = signalList.Count; i <= idx; i++)
            {
                signalList.Add(null);
            }

            if (signalList[idx] == null)
            {
                OneCandleSignal signal = new OneCandleSignal();
                signal.Signal = -1;
                signal.SellPattern = pattern;
                signalList[idx] = signal;
            }
        }

        void NeutralPattern(int curIdx, List<OneCandleSignal> signalList)
        {
            // First candle
            OneCandleStick curStick = null;

            if (curIdx < candleList.Count)
            {
                curStick = candleList[curIdx];
                // Invalid candles are skipped. Doji requires a zero body and SpinningTop a
                // positive one, so at most one of the two can match.
                if (!curStick.IsValid)
                {
                    return;
                }

                if (IsDoji(curStick)
                    && (setting.NeutralFlag & NeutralSignalPattern.Doji) == NeutralSignalPattern.Doji)
                {
                    AddNeutralSignal(signalList, curIdx, NeutralSignalPattern.Doji);
                }

                if (IsSpinning(curStick)
                    && (setting.NeutralFlag & NeutralSignalPattern.SpinningTop) == NeutralSignalPattern.SpinningTop)
                {
                    AddNeutralSignal(signalList, curIdx, NeutralSignalPattern.SpinningTop);
                }
            }
        }

        // Bullish single reversal
        void BullishReversalPattern(int curIdx, List<OneCandleSignal> signalList)
        {
            // First candle
            OneCandleStick preStick = null;
            OneCandleStick curStick = null;
            OneCandleStick nxtStick = null;
            OneCandleStick rdStick = null;
            OneCandleStick tdStick = null;

            // The single-candle checks need a previous bar. Hammer and InvertedHammer both require
            // the current low to be below the previous low, a new low during the downtrend.
            if ((curIdx - 1) >= 0)
            {
                preStick = candleList[curIdx - 1];
                curStick = candleList[curIdx];
                // An invalid candle returns at once, so none of the multi-candle patterns starting
                // at curIdx are checked either.
                if (!preStick.IsValid || !curStick.IsValid)
                {
                    return;
                }

                if (preStick.Low > curStick.Low
                    && IsHammer(curStick)
                    && (setting.BullishFlag & BuySignalPattern.Hammer) == BuySignalPattern.Hammer)
                {
                    AddBullishSignal(signalList, curIdx, BuySignalPattern.Hammer);
                }

                if (preStick.Low > curStick.Low
                    && IsShootingStar(curStick)
                    && (setting.BullishFlag & BuySignalPattern.InvertedHammer) == BuySignalPattern.InvertedHammer)
                {
                    AddBullishSignal(signalList, curIdx, BuySignalPattern.InvertedHammer);
                }
            }

            // Second candle
            if ((curIdx + 1) < candleList.Count)
            {
                curStick = candleList[curIdx];
                nxtStick = candleList[curIdx + 1];
                if (!curStick.IsValid || !nxtStick.IsValid)
                {
                    return;
                }

                // Both two-candle patterns need a black candle followed by a white one and are
                // recorded on the second bar. For the engulfing pattern, the white body opens
                // below the black close and closes above the black open.
                if (curStick.IsBlackBody && nxtStick.IsWhiteBody)
                {
                    // Detector for the Bullish Engulfing
                    if (curStick.Close > nxtStick.Open && nxtStick.Close > curStick.Open
                        && (setting.BullishFlag & BuySignalPattern.BullishEngulfing) == BuySignalPattern.BullishEngulfing)
                    {
                        AddBullishSignal(signalList, curIdx + 1, BuySignalPattern.BullishEngulfing);
                    }

                    // For the piercing line, the white candle opens below the black low and closes
                    // above the black body's midpoint but below its open. Black 110→100 has
                    // midpoint 105, so a close between 105 and 110 qualifies.
                    if (curStick.Low > nxtStick.Open
                        && IsLongCandle(curStick)
                        && nxtStick.Close > (curStick.Close + curStick.BodyLength / 2)
                        && nxtStick.Close < curStick.Open
                        && (setting.BullishFlag & BuySignalPattern.PiercingLine) == BuySignalPattern.PiercingLine)
                    {
                        AddBullishSignal(signalList, curIdx + 1, BuySignalPattern.PiercingLine);
                    }
                }
            }

            // Third candle
            if ((curIdx + 2) < candleList.Count)
            {
                // Reaching this block implies curIdx+1 is in range, so curStick and nxtStick were
                // set and validated above.
                rdStick = candleList[curIdx + 2];
                if (!rdStick.IsValid)
                {
                    return;
                }

                // Morning Star (it's for many situations)
                if (curStick.IsBlackBody
                  && rdStick.IsWhiteBody
                  && rdStick.Close > (curStick.Close + curStick.BodyLength / 2)
                  && IsDownsideGap(nxtStick, curStick, true)
                  && IsUpsideGap(rdStick, nxtStick, true)
                  && IsStar(nxtStick)
                  && (setting.BullishFlag & BuySignalPattern.MorningStar) == BuySignalPattern.MorningStar)
                {
                    // Morning star: a black candle, a small star gapping fully below its body,
                    // then a white candle gapping fully above the star and closing above the black
                    // midpoint. It is marked on the third bar.
                    AddBullishSignal(signalList, curIdx + 2, BuySignalPattern.MorningStar);
                }
            }

            // Three white soldiers follow a black candle; each of the three white candles opens
            // inside the previous body and closes higher. The pattern is marked on the fourth bar.
            if ((curIdx + 3) < candleList.Count)
            {
                tdStick = candleList[curIdx + 3];
                if (!tdStick.IsValid)
                {
                    return;
                }

                // It's kinda difficult that the trio follow all the Rules
                if (curStick.IsBlackBody
                    && nxtStick.IsWhiteBody
                    && rdStick.IsWhiteBody
                    && rdStick.Open > nxtStick.Open
                    && rdStick.Open < nxtStick.Close
                    && rdStick.Close > nxtStick.Close
                    && tdStick.IsWhiteBody
                    && tdStick.Open > rdStick.Open
                    && tdStick.Open < rdStick.Close
                    && tdStick.Close > rdStick.Close
                    && (setting.BullishFlag & BuySignalPattern.ThreeWhiteSoldiers) == BuySignalPattern.ThreeWhiteSoldiers)
                {
                    AddBullishSignal(signalList, curIdx + 3, BuySignalPattern.ThreeWhiteSoldiers);
                }
            }
        }

        // Bearish single reversal
        void BearishReversalPattern(int curIdx, List<OneCandleSignal> signalList)
        {
            OneCandleStick preStick = null;
            OneCandleStick curStick = null;
            OneCandleStick nxtStick = null;
            OneCandleStick rdStick = null;
            OneCandleStick tdStick = null;

            // First candle
            if ((curIdx - 1) >= 0)
            {
                // Mirrors the bullish checks: Hangman and ShootingStar need the current high to be
                // above the previous high, a new high during the uptrend.
                preStick = candleList[curIdx - 1];
                curStick = candleList[curIdx];
                if (!preStick.IsValid || !curStick.IsValid)
                {
                    return;
                }

                // Detector for the Hang Man
                if (preStick.High < curStick.High
                    && IsHammer(curStick)
                    && (setting.BearishFlag & SellSignalPattern.Hangman) == SellSignalPattern.Hangman)
                {
                    AddBearishSignal(signalList, curIdx, SellSignalPattern.Hangman);
                }

                if (preStick.High < curStick.High
                  && IsShootingStar(curStick)
                  && (setting.BearishFlag & SellSignalPattern.ShootingStar) == SellSignalPattern.ShootingStar)
                {
                    AddBearishSignal(signalList, curIdx, SellSignalPattern.ShootingStar);
                }
            }

            // Second candle
            if ((curIdx + 1) < candleList.Count)
            {
                curStick = candleList[curIdx];
                nxtStick = candleList[curIdx + 1];
                if (!curStick.IsValid || !nxtStick.IsValid)
                {
                    return;
                }

                // Needs a white candle followed by a black one. For engulfing, the black body
                // opens above the white close and closes below the white open.
                if (curStick.IsWhiteBody && nxtStick.IsBlackBody)
                {
                    // Detector for the Bearish Engulfing
                    if (curStick.Close < nxtStick.Open && nxtStick.Close < curStick.Open
                        && (setting.BearishFlag & SellSignalPattern.BearishEngulfing) == SellSignalPattern.BearishEngulfing)
                    {
                        AddBearishSignal(signalList, curIdx + 1, SellSignalPattern.BearishEngulfing);
                    }

                    // Dark cloud cover: the black candle opens above the white high and closes
                    // below the white body's midpoint but above its open. With white 100→110, a
                    // close between 100 and 105 qualifies.
                    if (curStick.High < nxtStick.Open
                        && IsLongCandle(curStick)
                        && nxtStick.Close < curStick.Open + curStick.BodyLength / 2
                        && nxtStick.Close > curStick.Open
                        && (setting.BearishFlag & SellSignalPattern.DarkCloudCover) == SellSignalPattern.DarkCloudCover)
                    {
                        AddBearishSignal(signalList, curIdx + 1, SellSignalPattern.DarkCloudCover);
                    }
                }
            }

            // Third candle
            if ((curIdx + 2) < candleList.Count)
            {
                rdStick = candleList[curIdx + 2];
                if (!rdStick.IsValid)
                {
                    return;
                }

                // Evening star: a white candle, a star gapping fully above it, then a black candle
                // gapping fully below the star and closing under the white midpoint.
                if (curStick.IsWhiteBody
                    && rdStick.IsBlackBody
                    && rdStick.Close < (curStick.Open + curStick.BodyLength / 2)
                    && IsUpsideGap(nxtStick, curStick, true)
                    && IsDownsideGap(rdStick, nxtStick, true)
                    && IsStar(nxtStick)
                    && (setting.BearishFlag & SellSignalPattern.EveningStar) == SellSignalPattern.EveningStar)
                {
                    AddBearishSignal(signalList, curIdx + 2, SellSignalPattern.EveningStar);
                }
            }

            // Three black crows follow a white candle; each black candle opens inside the previous
            // body and closes lower.
            if ((curIdx + 3) < candleList.Count)
            {
                tdStick = candleList[curIdx + 3];
                if (!tdStick.IsValid)
                {
                    return;
                }

                // It's kinda difficult that the trio follow all the Rules;
                // They tend not to be super-specific about this detection.
                if (curStick.IsWhiteBody
                    && nxtStick.IsBlackBody
                    && rdStick.IsBlackBody
                    && rdStick.Open < nxtStick.Open
                    && rdStick.Open > nxtStick.Close
                    && rdStick.Close < nxtStick.Close
                    && tdStick.IsBlackBody
                    && tdStick.Open < rdStick.Open
                    && tdStick.Open > rdStick.Close
                    && tdStick.Close < rdStick.Close
                    && (setting.BearishFlag & SellSignalPattern.ThreeBlackCrows) == SellSignalPattern.ThreeBlackCrows)
                {
                    AddBearishSignal(signalList, curIdx + 3, SellSignalPattern.ThreeBlackCrows);
                }
            }
        }

        /// <summary>
        /// Each pattern has its own bit so the settings masks can enable any combination; All sets
        /// every bit and so enables every pattern.
        /// </summary>
        [Flags]
        public enum BuySignalPattern
        {
            None = 0,
            Hammer = 1 << 0,
            BullishEngulfing = 1 << 1,
            InvertedHammer = 1 << 2,
            PiercingLine = 1 << 3,
            MorningStar = 1 << 4,
            ThreeWhiteSoldiers = 1 << 5,

            All = ~0
        };

        /// <summary>
        /// Neutral pattern bits use the same bitmask scheme.
        /// </summary>
        [Flags]
        public enum NeutralSignalPattern
        {
            None = 0,
            Doji = 1 << 0,
            SpinningTop = 1 << 1,
            All = ~0
        };

        /// <summary>
        /// Bearish pattern bits use the same scheme, with values parallel to the bullish enum.
        /// </summary>
        [Flags]
        public enum SellSignalPattern
        {
            None = 0,
            Hangman = 1 << 0,
            BearishEngulfing = 1 << 1,
            ShootingStar = 1 << 2,
            DarkCloudCover = 1 << 3,
            EveningStar = 1 << 4,
            ThreeBlackCrows = 1 << 5,

            All = ~0
        };
    }
}
