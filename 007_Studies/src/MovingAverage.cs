/*
 * Computes moving averages of a price series, both for charting and as a shared helper for other
 * studies. Calculate reads the study's parameters, pulls the chosen price series from the cache
 * and stores the result on the study's line. The public CalculateMovingAverage entry point first
 * maps the period through NormalizePeriod, then dispatches by type to one private routine per
 * average. Each private routine returns a list the same length as its input, with NaN where no
 * value exists. Exponential routines receive a smoothing factor rather than a bar count. Routines
 * that take a delay blank their earliest outputs with NaN, and CalculateDelay supplies a default
 * delay for callers that pass none.
 */
using SelreVel.Utilities;
using System;
using System.Collections.Generic;

namespace SelreVel.Studies
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Study with a single output line holding the average; Calculate casts Parameters to
    /// MovingAverageParameters, so any other parameter type makes it throw.
    /// </summary>
    [DataContract(IsReference = true)]
    [Overlay(true)]
    public class MovingAverage : Study
    {
        /// <summary>
        /// Starts with default parameters and one orange plotted line labelled from resources.
        /// </summary>
        public MovingAverage()
        {
            Parameters = new MovingAverageParameters();

            Lines.Add(new StudyLine(Studies.Properties.Resources.Avg, 1, Windows.Media.ThemeColor.Orange, PlotType.Line));
        }


        #region Methods

        /// <summary>
        /// Stores par on the study before calculating, so the new settings stay in effect after the
        /// call; par must be a MovingAverageParameters for the cast in Calculate to succeed.
        /// </summary>
        public void Calculate(StudyCache cache, StudyParameters par)
        {
            Parameters = par;
            Calculate(cache);
        }
        
        ///<summary>
        ///Calculate the moving average line using the study parameter.
        ///</summary>
        ///<param name="cache">Cache that contains all available price series.</param>
        public override void Calculate(StudyCache cache)
        {
            var pars = (MovingAverageParameters)Parameters;

            Shift = pars.Shift;
            // The delay stored in the parameters is passed on directly, so CalculateDelay is not
            // consulted here; a null price series or a failed calculation leaves DataArray null.
            Line.DataArray = CalculateMovingAverage(GetDataSeries(cache, pars.Price),
                                                    pars.AverageType,
                                                    pars.Period,
                                                    pars.Delay,
                                                    pars.GapFill);
        }

        /// <summary>
        /// Calculates the minimum delay for a moving average with a given type and period.
        /// </summary>
        /// <param name="type">Type of moving average.</param>
        /// <param name="period">Length of moving average in bars.</param>
        /// <returns></returns>
        public static int CalculateDelay(MovingAverageType type, double period)
        {
            // Works on the period as given, not on the output of NormalizePeriod, so exponential
            // periods here are bar counts, or smoothing factors when at or below 1.
            var delay = 0;
            switch (type)
            {
                case MovingAverageType.HamWeight:
                case MovingAverageType.Simple:
                case MovingAverageType.Weighted:
                    // Window averages lag by one full window, e.g. period 10 gives a delay of 10;
                    // the cast truncates a fractional period such as 10.7 to 10.
                    delay = (int)period;
                    break;
                case MovingAverageType.Exponential:
                case MovingAverageType.NoLagExponential:
                    // A bar count above 1 gives twice that many bars, e.g. 10 gives 20; a value at
                    // or below 1 is read as a smoothing factor, e.g. 0.2 gives 4 / 0.2 = 20.
                    if (period > 1.0) delay = (int)(period * 2.0); else delay = (int)(4.0 / period);
                    break;
                case MovingAverageType.Modified:
                    // Period 10 gives 50.
                    delay = (int)(period * 5.0);
                    break;
                case MovingAverageType.DoubleExponential:
                    // Twice the single exponential delay, e.g. period 10 gives 2 * 20 = 40.
                    if (period > 1.0) delay = 2 * (int)(period * 2.0); else delay = 2 * (int)(4.0 / period);
                    break;
                case MovingAverageType.TripleExponential:
                    // Three times the single exponential delay, e.g. period 10 gives 3 * 20 = 60.
                    if (period > 1.0) delay = 3 * (int)(period * 2.0); else delay = 3 * (int)(4.0 / period);
                    break;
                case MovingAverageType.Triangular:
                    // An odd or fractional period is rounded up by one before doubling: 9 gives 10
                    // and then 20, 9.5 also gives 20, and 10 gives 20.
                    delay = (int)period;
                    // ReSharper disable CompareOfFloatsByEqualityOperator
                    if ((period % 2.0) != 0.0) delay++;
                    // ReSharper restore CompareOfFloatsByEqualityOperator
                    delay *= 2;
                    break;
                default:
                    // Types without a case of their own, including Adaptive, LeastSquares and
                    // WildersSmoothing, use the truncated period.
                    delay = (int)period;
                    break;
            }
            // Negative periods can produce negative values, e.g. -3 for a simple average, so the
            // result is clamped at zero.
            if (delay < 0) delay = 0;
            return (delay);
        }

        /// <summary>
        /// Uses the delay stored in the parameters rather than deriving one.
        /// </summary>
        public static IList<double> CalculateMovingAverage(IList<double> input, MovingAverageParameters parms)
        {
            return (CalculateMovingAverage(input, parms.AverageType, parms.Period, parms.Delay, parms.GapFill));
        }

        /// <summary>
        /// Derives the delay with CalculateDelay from the period as given, before the main overload
        /// normalizes it.
        /// </summary>
        public static IList<double> CalculateMovingAverage(IList<double> input, MovingAverageType type, double period, bool gapFill)
        {
            return (CalculateMovingAverage(input, type, period, CalculateDelay(type, period), gapFill));
        }

        /// <summary>
        /// Calculates a moving average.
        /// </summary>
        /// <param name="input">Series of input data.</param>
        /// <param name="type">Type of moving average.</param>
        /// <param name="period">Number of input values to average.</param>
        /// <param name="delay">Lag in the output values.</param>
        /// <param name="gapFill">Fill in missing data.</param>
        /// <returns>Series of output data.</returns>
        public static IList<double> CalculateMovingAverage(IList<double> input, MovingAverageType type, double period, int delay, bool gapFill)
        {
            // A null input yields null; callers must therefore handle a null result as well as NaN
            // entries.
            if (input == null)
                return (null);
            // After this call the four exponential types carry a smoothing factor between 0.001
            // and 1, and every other type carries a whole bar count of at least 1.
            period = NormalizePeriod(type, period);
            try
            {
                switch (type)
                {
                    case MovingAverageType.Adaptive:
                        // Ignores delay and gapFill and uses fixed fast and slow lengths of 2 and
                        // 30.
                        return (CalculateAdaptiveAverage(input, period, 2, 30));
                    case MovingAverageType.DoubleExponential:
                        return (CalculateDoubleExponentialAverage(input, period, delay));
                    case MovingAverageType.Exponential:
                        return (CalculateExponentialAverage(input, period, delay));
                    case MovingAverageType.HamWeight:
                        return (CalculateHamWeightedAverage(input, period, delay, gapFill));
                    case MovingAverageType.LeastSquares:
                        // Only the truncated period is passed on; delay and gapFill have no effect
                        // for least squares.
                        return TimeSeriesForecast.Calculate(input, (int)period);
                    case MovingAverageType.Modified:
                        return (CalculateModifiedAverage(input, period, delay));
                    case MovingAverageType.NoLagExponential:
                        return (CalculateNoLagExponentialAverage(input, period, delay, gapFill));
                    case MovingAverageType.Simple:
                        return (CalculateSimpleAverage(input, period, delay, gapFill));
                    case MovingAverageType.TripleExponential:
                        return (CalculateTripleExponentialAverage(input, period, delay));
                    case MovingAverageType.Triangular:
                        return (CalculateTriangularAverage(input, period, delay, gapFill));
                    case MovingAverageType.Weighted:
                        return (CalculateWeightedAverage(input, period, delay));
                    case MovingAverageType.WildersSmoothing:
                        return (CalculateWildersSmoothing(input, period, delay));
                    default:
                        {
                            // An unrecognized type produces an all-NaN series of the input's
                            // length rather than null.
                            var count = input.Count;
                            var result = new List<double>(count);
                            while ((count--) > 0)
                                result.Add(double.NaN);
                            return (result);
                        }
                }
            }
            catch (Exception ex)
            {
                // The exception is printed and swallowed, so a failure reaches callers only as a
                // null result.
                Console.WriteLine(ex);
            }
            return (null);
        }

        /// <summary>
        /// Normalizes a moving average period based on a moving average type.
        /// </summary>
        /// <param name="type">Type of moving average.</param>
        /// <param name="period">Number of input values to average.</param>
        /// <returns>Normalized period.</returns>
        public static double NormalizePeriod(MovingAverageType type, double period)
        {
            // The sign is dropped first, so -10 behaves like 10.
            period = Math.Abs(period);
            switch (type)
            {
                case MovingAverageType.DoubleExponential:
                case MovingAverageType.Exponential:
                case MovingAverageType.NoLagExponential:
                case MovingAverageType.TripleExponential:
                    // A bar count N of at least 1 becomes the factor 2 / (N + 1), e.g. 10 becomes
                    // 2 / 11 ≈ 0.1818 and 1 becomes 1; smaller values are kept as a factor, with
                    // 0.001 as the floor.
                    if (period < 0.001)
                        period = 0.001;
                    if (period >= 1.0)
                        period = 2.0 / (period + 1.0);
                    break;
                default:
                    // The reverse mapping: a value below 1 is read as a factor and turned into a
                    // bar count with 2 / f - 1, so 0.2 becomes 9 and anything under 0.001 becomes
                    // 1; the result is then floored, so 10.7 becomes 10.
                    if (period < 0.001)
                        period = 1;
                    else if (period < 1.0)
                        period = (2.0 / period) - 1.0;
                    period = Math.Floor(period);
                    break;
            }
            return (period);
        }

        #endregion

        #region Core Calculation

        /// <summary>
        /// Adaptive moving average.
        /// </summary>
        /// <param name="input">Series of input data.</param>
        /// <param name="periods">Number of input values to average.</param>
        /// <param name="fastest">Speed of rising prices.</param>
        /// <param name="slowest">Speed of declining prices.</param>
        /// <returns>Series of output data.</returns>
        static List<double> CalculateAdaptiveAverage(IList<double> input, double periods, double fastest, double slowest)
        {
            if (input == null)
                return (null);
            int count = input.Count;
            double difference = 0;
            double da, pi, b2, o2, n1, nj;
            double noise = 0;
            double slope, last = 0;
            double constant = 0;
            double lines = 0;
            int i, j, k;
            bool seed = false;
            var result = new List<double>(count);
            // Fast and slow smoothing constants of the form 2 / (n + 1); with the lengths passed
            // in they are 2/3 and 2/31.
            double factor = 2.0 / ((double)fastest + 1.0);
            double factorMinus = 2.0 / ((double)slowest + 1.0);
            for (i = 0; i < count; i++)
            {
                da = input[i];
                // Indices below periods produce NaN, so a full lookback exists before smoothing
                // starts; periods is a whole number here after normalization.
                if (i > periods - 1.0)
                    if (!double.IsNaN(da))
                    {
                        // The first valid bar after warm-up seeds the average with its own value,
                        // which is also emitted.
                        if (!seed)
                        {
                            last = da;
                            constant = last;
                            seed = true;
                        }
                        else
                        {
                            if (seed)
                            {
                                // Starts periods - 1 bars back and moves to older bars until a
                                // non-NaN value is found; the distance to it is the net change
                                // over the window.
                                k = (int)periods - 1;
                                do
                                {
                                    o2 = input[i - k];
                                    k++;
                                }
                                while ((k >= 0) && (k <= i) && (double.IsNaN(o2)));
                                if (double.IsNaN(o2))
                                    difference = 0;
                                else
                                    difference = Math.Abs(da - o2);
                                if (difference != 0)
                                {
                                    // pi sums the absolute bar-to-bar changes across the window,
                                    // each end found by skipping NaN entries backward, so b2 = net
                                    // change / total movement; for gap-free data it is at most 1.
                                    pi = 0;
                                    for (j = 0; j < periods - 1.0; j++)
                                    {
                                        k = 0;
                                        do
                                        {
                                            nj = input[i - (j + k)];
                                            k++;
                                        }
                                        while (((i - (j + k)) >= 0) && (double.IsNaN(nj)));
                                        k = 0;
                                        do
                                        {
                                            n1 = input[i - (j + k + 1)];
                                            k++;
                                        }
                                        while (((i - (j + k + 1)) >= 0) && (double.IsNaN(n1)));
                                        pi += Math.Abs(nj - n1);
                                    }
                                    // A flat window or no net change gives b2 = 0, the slowest
                                    // smoothing.
                                    if (pi == 0)
                                        b2 = 0;
                                    else
                                        b2 = difference / pi;
                                }
                                else
                                    b2 = 0;
                                // The squared blended constant sets how far the average moves
                                // toward the new value: b2 = 1 gives (2/3)^2 ≈ 0.444 and b2 = 0
                                // gives (2/31)^2 ≈ 0.0042.
                                noise = Math.Pow(((b2 * (factor - factorMinus)) + factorMinus), 2.0);
                                constant = last + (noise * (da - last));
                            }
                            else
                            {
                                constant = da;
                                seed = true;
                            }
                            last = constant;
                        }
                    }
                    else
                    {
                        // A NaN input after warm-up emits NaN but leaves last unchanged, so
                        // smoothing resumes from the previous average.
                        constant = double.NaN;
                    }
                else
                    constant = double.NaN;
                result.Add(constant);
            }
            return (result);
        }

        /// <summary>
        /// Double exponential average.
        /// </summary>
        /// <param name="input">Series of input data.</param>
        /// <param name="period">Number of input values to average.</param>
        /// <param name="delay">Lag in the output values.</param>
        /// <returns>Series of output data.</returns>
        static List<double> CalculateDoubleExponentialAverage(IList<double> input, double period, int delay)
        {
            if (input == null)
                return (null);
            // Only the second pass carries the delay; its leading NaN entries carry into the
            // result through the NaN check below.
            IList<double> ema = CalculateExponentialAverage(input, period, 0);
            IList<double> dema = CalculateExponentialAverage(ema, period, delay);
            var count = input.Count;
            var result = new List<double>(count);
            for (var i = 0; i < count; i++)
            {
                double emaValue = ema[i], demaValue = dema[i];
                // Computes 2 * ema - ema of ema, e.g. ema 12 and dema 11 give 13; a NaN in either
                // pass gives NaN.
                if (!(double.IsNaN(emaValue) || double.IsNaN(demaValue)))
                    result.Add((2.0 * emaValue) - demaValue);
                else
                    result.Add(double.NaN);
            }
            return (result);
        }

        /// <summary>
        /// Exponential moving average.
        /// </summary>
        /// <param name="input">Series of input data.</param>
        /// <param name="period">Number of input values to average.</param>
        /// <param name="delay">Lag in the output values.</param>
        /// <returns>Series of output data.</returns>
        static List<double> CalculateExponentialAverage(IList<double> input, double period, int delay)
        {
            if (input == null)
                return (null);
            var count = input.Count;
            var result = new List<double>(count);
            double value = 0;
            int i;
            // Leading NaN inputs are copied as NaN and each uses up one unit of delay, so the
            // delay counts from the start of the series, not from the first valid value.
            for (i = 0; i < count; i++)
            {
                value = input[i];
                if (!double.IsNaN(value))
                    break;
                if (delay > 0)
                    delay--;
                result.Add(double.NaN);
            }
            // The first valid value seeds the average, and the loop below restarts at that same
            // index, so the first output equals it because (value - avg) * period is 0; an all-NaN
            // input leaves the loop below empty.
            double avg = value;
            for (; i < count; i++)
            {
                value = input[i];
                double exp;
                if (!double.IsNaN(value))
                {
                    // period is a smoothing factor here, e.g. with 2/11 an average of 10 and an
                    // input of 21 move to 10 + 11 * 2/11 = 12.
                    avg += (value - avg) * period;
                    exp = avg;
                }
                else
                    exp = double.NaN;
                // Delay only blanks outputs while the average keeps updating, so values after the
                // delay are unchanged by it.
                if (delay > 0)
                {
                    result.Add(double.NaN);
                    delay--;
                }
                else
                    result.Add(exp);
            }
            return (result);
        }

        /// <summary>
        /// Hamming weighted average.
        /// </summary>
        /// <param name="input">Series of input data.</param>
        /// <param name="period">Number of input values to average.</param>
        /// <param name="delay">Lag in the output values.</param>
        /// <param name="gapFill">Fill in missing data.</param>
        /// <returns>Series of output data.</returns>
        static List<double> CalculateHamWeightedAverage(IList<double> input, double period, int delay, bool gapFill)
        {
            if (input == null)
                return (null);
            int count = input.Count;
            // scount is the window length, and HamWeights builds exactly scount weights.
            int scount = (int)period;
            int good1 = 0, good2 = 0;
            var weight = new HamWeights(scount);
            var result = new List<double>(count);
            double prev = double.NaN, prev2 = double.NaN;
            double good;
            for (var i = 0; i < count; i++)
            {
                double value = input[i];
                // With gapFill a NaN takes the last valid input; NaN entries before any valid
                // input stay NaN and are not counted.
                if (gapFill)
                {
                    if (double.IsNaN(value))
                        value = prev;
                    else
                        prev = value;
                }
                if (!double.IsNaN(value))
                {
                    // good1 counts usable values, and output begins only once more than scount of
                    // them have been seen.
                    good1++;
                    if (good1 > scount)
                    {
                        // good2 advances to the oldest usable value of the window, filling gaps
                        // through prev2 the same way the incoming side does through prev, so both
                        // sides skip the same entries.
                        do
                        {
                            value = input[good2++];
                            if (gapFill)
                            {
                                if (double.IsNaN(value))
                                    value = prev2;
                                else
                                    prev2 = value;
                            }
                        }
                        while (double.IsNaN(value));
                        // For gap-free input with scount 3, the output at index 3 is input[0] * w0
                        // + input[1] * w1 + input[2] * w2; the final fetch in the loop reads one
                        // value past the window that is not added.
                        double smooth = 0;
                        var ii = good2;
                        var xvalue = value;
                        var pvalue = prev2;
                        for (var ti = 0; ti < weight.Count; ti++)
                        {
                            var wgt = weight[ti];
                            smooth += xvalue * wgt;
                            do
                            {
                                xvalue = input[ii++];
                                if (gapFill)
                                {
                                    if (double.IsNaN(xvalue))
                                        xvalue = pvalue;
                                    else
                                        pvalue = xvalue;
                                }
                            }
                            while (double.IsNaN(xvalue));
                        }
                        good = smooth;
                    }
                    else
                        good = double.NaN;
                }
                else
                    good = double.NaN;
                if (delay > 0)
                {
                    result.Add(double.NaN);
                    delay--;
                }
                else
                    result.Add(good);
            }
            return (result);
        }

        /// <summary>
        /// Modified moving average.
        /// </summary>
        /// <param name="input">Series of input data.</param>
        /// <param name="period">Number of input values to average.</param>
        /// <param name="delay">Lag in the output values.</param>
        /// <returns>Series of output data.</returns>
        static List<double> CalculateModifiedAverage(IList<double> input, double period, int delay)
        {
            if (input == null)
                return (null);
            int count = input.Count;
            int iperiod = (int)period;
            double mavg = 0;
            var result = new List<double>(count);
            // After each output the running total is scaled by (period - 1) / period, so the next
            // output is (previous average * (period - 1) + new value) / period.
            double factor = (period - 1) / period;
            int seed = 0;
            for (var i = 0; i < count; i++)
            {
                double value = input[i];
                double result2;
                // A NaN input neither adds to the total nor counts toward seed.
                if (!double.IsNaN(value))
                {
                    seed++;
                    mavg += value;
                    // Trace with period 3 and inputs 3, 6, 9, 12: the total reaches 18 at the
                    // third value and gives 6, then shrinks to 12; adding 12 gives 24, so the next
                    // output is 8.
                    if (seed >= iperiod)
                    {
                        result2 = (mavg / period);
                        mavg *= factor;
                    }
                    else
                        result2 = double.NaN;
                }
                else
                    result2 = double.NaN;
                if (delay > 0)
                {
                    result.Add(double.NaN);
                    delay--;
                }
                else
                    result.Add(result2);
            }
            return (result);
        }

        /// <summary>
        /// No-lag exponential average.
        /// </summary>
        /// <param name="input">Series of input data.</param>
        /// <param name="periods">Number of input values to average.</param>
        /// <param name="delay">Lag in the output values.</param>
        /// <param name="gapFill">Fill in missing data.</param>
        /// <returns>Series of output data.</returns>
        static List<double> CalculateNoLagExponentialAverage(IList<double> input, double periods, int delay, bool gapFill)
        {
            if (input == null)
                return (null);
            var count = input.Count;
            // (2 - a) / a recovers the bar count N from a = 2 / (N + 1), so N = 10 gives (10 +
            // 0.999999) / 2 = 5.4999995, which is truncated to a lag of 5.
            int i, seed = 0, lag = (int)(((2.0 - periods) / periods + 0.999999) / 2.0);
            var result = new List<double>(count);
            int good = 0;
            double last = 0, prev2 = 0, best;
            double prev;
            // Leading NaN entries are emitted as NaN and each uses up one unit of delay; good ends
            // as the index of the first valid input, which also seeds last, prev and prev2.
            for (i = 0; i < count; i++)
            {
                last = input[i];
                if (double.IsNaN(last))
                {
                    if (delay > 0)
                        delay--;
                    result.Add(double.NaN);
                }
                else
                    break;
                good = i + 1;
            }
            prev = last;
            prev2 = last;
            for (; i < count; i++)
            {
                double value = input[i];
                if (double.IsNaN(value))
                {
                    best = double.NaN;
                }
                else if (seed++ >= lag)
                {
                    do
                    {
                        prev = input[good++];
                        // Without gapFill the trailing pointer skips NaN entries; with it they
                        // take the last valid value that pointer has passed.
                        if (gapFill)
                        {
                            if (double.IsNaN(prev))
                                prev = prev2;
                            else
                                prev2 = prev;
                        }
                    } while (double.IsNaN(prev));
                    // An exponential average of 2 * value - prev, the current value extended by
                    // its change over the lag, e.g. factor 0.5, last 10, value 12 and prev 8 give
                    // (24 - 8) * 0.5 + 0.5 * 10 = 13.
                    last = (value * 2.0 - prev) * periods + (1.0 - periods) * last;
                    best = last;
                }
                else
                    best = double.NaN;
                if (delay > 0)
                {
                    delay--;
                    result.Add(double.NaN);
                }
                else
                    result.Add(best);
            }
            return (result);
        }

        /// <summary>
        /// Simple average.
        /// </summary>
        /// <param name="input">Series of input data.</param>
        /// <param name="period">Number of input values to average.</param>
        /// <param name="delay">Lag in the output values.</param>
        /// <param name="gapFill">Fill in missing data.</param>
        /// <returns>Series of output data.</returns>
        static List<double> CalculateSimpleAverage(IList<double> input, double period, int delay, bool gapFill)
        {
            if (input == null)
                return (null);
            int count = input.Count;
            int scount = (int)period;
            int seed = 0, good = 0;
            double sum = 0;
            var result = new List<double>(count);
            double prev = double.NaN, prev2 = double.NaN;
            double constant;
            for (var i = 0; i < count; i++)
            {
                double value = input[i];
                // With gapFill a NaN repeats the last valid input; NaN entries before any valid
                // input stay NaN and are not counted.
                if (gapFill)
                {
                    if (double.IsNaN(value))
                        value = prev;
                    else
                        prev = value;
                }
                if (!double.IsNaN(value))
                {
                    seed++;
                    sum += value;
                    // Trace with period 3 and inputs 1, 2, 3, 4: the sum of 6 at the third value
                    // gives 2, and input[0] is dropped to leave 5; adding 4 gives 9, so the output
                    // is 3 and input[1] is dropped.
                    if (seed >= scount)
                    {
                        constant = sum / period;
                        // good walks forward with the same NaN skipping and gap filling as the
                        // incoming side, via prev2, so the value removed is the one added scount
                        // usable values earlier.
                        do
                        {
                            value = input[good++];
                            if (gapFill)
                            {
                                if (double.IsNaN(value))
                                    value = prev2;
                                else
                                    prev2 = value;
                            }
                        }
                        while (double.IsNaN(value));
                        sum -= value;
                    }
                    else
                        constant = double.NaN;
                }
                else
                    constant = double.NaN;
                if (delay > 0)
                {
                    result.Add(double.NaN);
                    delay--;
                }
                else
                    result.Add(constant);
            }
            return (result);
        }

        /// <summary>
        /// Triangular moving average.
        /// </summary>
        /// <param name="input">Series of input data.</param>
        /// <param name="period">Number of input values to average.</param>
        /// <param name="delay">Lag in the output values.</param>
        /// <param name="gapFill">Fill in missing data.</param>
        /// <returns>Series of output data.</returns>
        static List<double> CalculateTriangularAverage(IList<double> input, double period, int delay, bool gapFill)
        {
            if (input == null)
                return (null);
            // Each of the two chained simple averages uses half the period, rounded up, so 10 and
            // 9 both give 5.
            int period1 = (int)period;
            if ((period1 % 2) != 0)
                period1++;
            period1 /= 2;

            // Only the outer pass carries the delay; the NaN warm-up of the inner pass reaches the
            // outer pass, which skips those entries.
            return (CalculateSimpleAverage(
                    CalculateSimpleAverage(input, period1, 0, gapFill), period1, delay, gapFill));
        }

        /// <summary>
        /// Triple exponential average.
        /// </summary>
        /// <param name="input">Series of input data.</param>
        /// <param name="period">Number of input values to average.</param>
        /// <param name="delay">Lag in the output values.</param>
        /// <returns>Series of output data.</returns>
        static List<double> CalculateTripleExponentialAverage(IList<double> input, double period, int delay)
        {
            if (input == null)
                return (null);
            IList<double> ema = CalculateExponentialAverage(input, period, 0);
            IList<double> ema2 = CalculateExponentialAverage(ema, period, 0);
            // Three chained passes, combined as 3 * ema - 3 * ema2 + ema3; only the last pass
            // carries the delay, and a NaN in any pass gives NaN.
            IList<double> ema3 = CalculateExponentialAverage(ema2, period, delay);
            var count = input.Count;
            var result = new List<double>(count);
            for (var i = 0; i < count; i++)
            {
                double emaValue = ema[i], ema2Value = ema2[i], ema3Value = ema3[i];
                if (!(double.IsNaN(emaValue) || double.IsNaN(ema2Value) || double.IsNaN(ema3Value)))
                    result.Add((3.0 * emaValue) - (3.0 * ema2Value) + ema3Value);
                else
                    result.Add(double.NaN);
            }
            return (result);
        }

        /// <summary>
        /// Weighted moving average.
        /// </summary>
        /// <param name="input">Series of input data.</param>
        /// <param name="period">Number of input values to average.</param>
        /// <param name="delay">Lag in the output values.</param>
        /// <returns>Series of output data.</returns>
        static List<double> CalculateWeightedAverage(IList<double> input, double period, int delay)
        {
            if (input == null)
                return (null);
            var count = input.Count;
            int iperiod = (int)period;
            int seed = 0;
            var result = new List<double>(count);
            // Weights fall linearly from n * fdiv2 = 2 / (n + 1) for the newest value to fdiv2 for
            // the oldest and sum to 1; with n = 3 they are 3/6, 2/6 and 1/6, so inputs 1, 2, 3
            // give (9 + 4 + 1) / 6 ≈ 2.333.
            double fdiv2 = 2.0 / ((period) * (period + 1));
            var weight = period * fdiv2;
            for (var i = 0; i < count; i++)
            {
                double value = input[i];
                double result2;
                if (!double.IsNaN(value))
                {
                    seed++;
                    // seed counts valid values, so once it reaches iperiod the backward walk below
                    // finds iperiod valid values, skipping NaN entries, without passing index 0.
                    if (seed >= iperiod)
                    {
                        double constant = weight;
                        double sum = 0.0;
                        int period2 = iperiod;
                        int k = i;
                        while (period2 > 0)
                        {
                            value = input[k--];
                            if (!double.IsNaN(value))
                            {
                                sum += constant * value;
                                constant -= fdiv2;
                                period2--;
                            }
                        }
                        result2 = sum;
                    }
                    else
                        result2 = double.NaN;
                }
                else
                    result2 = double.NaN;
                if (delay > 0)
                {
                    result.Add(double.NaN);
                    delay--;
                }
                else
                    result.Add(result2);
            }
            return (result);
        }


        /// <summary>
        /// Wilder's smoothing.
        /// </summary>
        /// <param name="input">Series of input data.</param>
        /// <param name="period">Number of input values to average.</param>
        /// <param name="delay">Lag in the output values.</param>
        /// <returns>Series of output data.</returns>
        static List<double> CalculateWildersSmoothing(IList<double> input, double period, int delay)
        {
            if (input == null)
                return (null);
            int count = input.Count;
            var result = new List<double>(count);
            double value = 0;
            int i;
            // Leading NaN inputs are copied as NaN and use up delay, as in the exponential
            // average.
            for (i = 0; i < count; i++)
            {
                value = input[i];
                if (!double.IsNaN(value))
                    break;
                if (delay > 0)
                    delay--;
                result.Add(double.NaN);
            }
            double smooth = value;
            for (; i < count; i++)
            {
                value = input[i];
                double smooth2;
                if (!double.IsNaN(value))
                {
                    // Each output is (value + (period - 1) * previous) / period, and the seed
                    // makes the first output equal the first valid input; e.g. period 3, a first
                    // value of 6 and a next value of 9 give (9 + 12) / 3 = 7.
                    smooth2 = (value + (period - 1.0) * smooth) / period;
                    smooth = smooth2;
                }
                else
                    smooth2 = double.NaN;
                if (delay > 0)
                {
                    result.Add(double.NaN);
                    delay--;
                }
                else
                    result.Add(smooth2);
            }
            return (result);
        }
        #endregion
        #region Nested type: HamWeights

        /// <summary>
        /// Window weights for the Hamming average, one per bar, computed once in the constructor.
        /// </summary>
        class HamWeights : List<double>
        {
            public HamWeights(int count)
                : base(count)
            {
                double weight, sinus, cosinus;

                double count1 = count;
                double weight1 = 1.0 / count1;
                double weight4 = 0.8518518518518519 / count1;

                // Each weight is 1 / count minus a term from a two-variable recurrence stepped by
                // 2 * sin(PI / count), so only one sine is evaluated for the whole table.
                sinus = Math.Sin(Math.PI / count1);
                cosinus = sinus + sinus;
                sinus = -sinus * weight4;
                weight = weight4;
                while (count-- > 0)
                {
                    Add(weight1 - weight);
                    sinus += cosinus * weight;
                    weight -= cosinus * sinus;
                }
            }
        }

        #endregion
    }
}
