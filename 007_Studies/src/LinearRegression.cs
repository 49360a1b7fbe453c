/*
 * Fits a regression line to a price series and derives confidence bands and a crossing-signal line
 * from it. Calculate reads the parameters and the input series, then takes one of two paths. For
 * Linear and Log it fits one line over the most recent Period valid points and draws that line
 * across the whole series. For Quadratic and Continuous it fits a rolling window that ends at each
 * bar. Both paths set the band lines as a side effect and return the regression line, and
 * Calculate then blanks bars outside the requested extent. CalculateSumOfSquares and
 * SimplePoint2PointRegression are static helpers that work on a bare series, and the static flag
 * xSeriesDirectionPastToFuture is shared by every caller of the first.
 */
#region using
using SelreVel.Windows.Media;
using SelreVel.Core.API.Price;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;

#endregion
namespace SelreVel.Studies
{
    /// <summary>
    /// Linear Regression technical studies
    /// </summary>
    [DataContract]
    [Overlay(true)]
    public class LinearRegression : Study
    {
        #region Constructors

        /// <summary>
        /// default constructor
        /// </summary>
        public LinearRegression()
            : base()
        {
            this.DefaultScale = AspenScale.AspenScaleDecimal2;
            // Every calculation method casts Parameters to this type, so any later replacement
            // must be a LinearRegressionParameters or a subclass of it.
            this.Parameters = new LinearRegressionParameters();
            // TopLine, BottomLine and SignalLine read these lines back by position 1, 2 and 3, so
            // reordering this array changes what those properties return.
            this.Lines.AddRange(
                new StudyLine[] 
                {
                    new StudyLine(Resources.Regression, 1, ThemeColor.Study1, PlotType.Line),
                    new StudyLine(Resources.CIHigh, 1, ThemeColor.StudyVariance, PlotType.Line, DashStyles.Dot),
                    new StudyLine(Resources.CILow, 1, ThemeColor.Study2, PlotType.Line, DashStyles.Dot),
                    new StudyLine(Resources.Signal, 1, ThemeColor.Study4, PlotType.NotDrawn)
                });
        }

        #endregion

        #region Properties
        /// <summary>
        /// Upper confidence line
        /// </summary>
        public StudyLine TopLine => this.Lines[1];

        /// <summary>
        /// Lower confidence line
        /// </summary>
        public StudyLine BottomLine => this.Lines[2];
 
        /// <summary>
        /// Results of the regression calculation in order to establish signals
        /// </summary>
        [Browsable(false)]
        public StudyLine SignalLine => this.Lines[3];

        #endregion

        #region Methods

        #region CALCULATE
        /// <summary>
        /// calculate the values of the study
        /// </summary>
        /// <param name="cache">study data cache</param>
        public override void Calculate(StudyCache cache)
        {
            // The cast throws if Parameters holds another parameter type, and the series chosen by
            // Price is the only input to either fit.
            LinearRegressionParameters lrParams = (LinearRegressionParameters)this.Parameters;
            IList<double> inputLine = cache.GetDataSeries(this, lrParams.Price);

            LinearRegressionMethod method = lrParams.Method;
            // Log and Linear share the single fit whose line spans the whole series. Quadratic and
            // Continuous share the rolling fit, which differ only in whether a squared time term
            // is added.
            switch (method)
            {
                case LinearRegressionMethod.Log:
                case LinearRegressionMethod.Linear:
                    this.Line.DataArray = CalcLRLinear(inputLine);
                    break;
                case LinearRegressionMethod.Quadratic:
                case LinearRegressionMethod.Continuous:
                    this.Line.DataArray = CalcLRContinuous(inputLine);
                    break;
            }
            // Adjust the study line for the value of "extendLeft" and "extendRight" parameters
            // they should not extend past the most recent data point
            if (!lrParams.ExtendLeft || !lrParams.ExtendRight)
            {
                // lastI ends at the last index holding a real input value and stops at 0 rather
                // than going negative. Bars after it are slots with no price, which ExtendRight
                // decides about.
                int iCount = inputLine.Count;
                // last not NaN record
                int lastI = iCount - 1;
                while (lastI > 0 && double.IsNaN(inputLine[lastI])) lastI--;

                // started data point
                if (!lrParams.ExtendLeft)
                {
                    // Keeps Period bars before the last valid one, plus the last one itself.
                    // Example: 200 valid bars with Period 100 give lastI 199 and blank indexes 0
                    // to 98, so 101 bars stay drawn. When the data starts late, blanking reaches
                    // at least up to firstI. When lastI is at or below Period, nothing is blanked.
                    int period = (int)lrParams.Period;
                    int firstI = 0;
                    while (firstI < iCount && double.IsNaN(inputLine[firstI])) firstI++;
                    if (lastI > 0 && lastI > period) this.ReplaceNaN(0, Math.Max(lastI - period, firstI));
                }
                // Terminated data point
                if (!lrParams.ExtendRight)
                {
                    // Blanks every bar after the last valid input, so the line and bands stop at
                    // the most recent price instead of running into empty slots.
                    this.ReplaceNaN(lastI + 1, iCount);
                }
            }
        }//Calculate
        /// <summary>
        /// Calculate the linear regression study
        /// </summary>
        /// <param name="cache"></param>
        /// <param name="parameters"></param>
        /// <param name="result"></param>
        public static void Calculate(StudyCache cache, StudyParameters parameters, List<IList<double>> result)
        {
            // Runs on a fresh instance with the given parameters. It then appends the four line
            // arrays to result in constructor order: regression, upper band, lower band, signal.
            // Entries already in result stay in place.
            var _st = new LinearRegression();
            _st.Parameters = parameters;
            _st.Calculate(cache);
            for (int i = 0; i < _st.Lines.Count; i++)
            {
                IList<double> line = new List<double>();
                line = _st.Lines[i].DataArray;
                result.Add(line);
            }
        }
        /// <summary>
        /// Replaces Parameters and then calculates; LinearRegressionSignal calls this overload with
        /// its own parameter object.
        /// </summary>
        public void Calculate(StudyCache cache, StudyParameters par)
        {
            this.Parameters = par;
            this.Calculate(cache);
        }
        /// <summary>
        /// Calculates the continuous or quadratic regression study values
        /// </summary>
        /// <param name="inputLine"></param>
        /// <returns></returns>
        private IList<double> CalcLRContinuous(IList<double> inputLine)
        {
            // Each valid bar gets a regression over the latest Period valid points ending at that
            // bar, with the bar index as time. Running sums add the new point and, after each fit,
            // subtract the oldest one, so every step costs constant time. A NaN input yields NaN
            // in all three outputs and is skipped both when adding and when rolling off. Null
            // input returns null and leaves the band lines as they were.
            if (inputLine == null)
                return null;

            int inputLength = inputLine.Count;
            List<double> resultLine = new List<double>(inputLength);
            List<double> topLine = new List<double>(inputLength);
            List<double> bottomLine = new List<double>(inputLength);

            LinearRegressionParameters parameters = (LinearRegressionParameters)this.Parameters;
            LinearRegressionMethod method = parameters.Method;

            // P is both the window size and the divisor in every centered sum, so the formulas
            // hold because a fit only happens when the sums cover exactly P points.
            double P = parameters.Period;
            double deviation = parameters.Sigmas;
            double slope = 0, standErr;
            // partialSumOfPrice accumulates price times the index squared, and
            // partialSumOfTimeCubed and partialSumOfTimeQuad accumulate the third and fourth
            // powers of the index. These three are updated only for Quadratic.
            double sumOfPriceByTime = 0, sumOfTime = 0, sumOfTimeSquared = 0,
                sumOfPrice = 0, sumOfPriceSquared = 0,
                partialSumOfPrice = 0, partialSumOfTimeCubed = 0, partialSumOfTimeQuad = 0;
            double A, B, C, D, E, F, G, H = 0, Y = 0, predictedY;
            // nextValidIndex points just past the last input read for roll-off, and remove holds
            // that input's index. Both start before index 0 and advance together, so remove is
            // always the index of the value just subtracted. nActual counts every valid point seen
            // and is never decremented.
            int i, nextValidIndex = 0, remove = -1, nActual = 0;

            //vector index offset for removed data and oldest data point
            for (i = 0; i < inputLength; i++)
            {
                double currentData = inputLine[i];
                if (double.IsNaN(currentData))
                {
                    resultLine.Add(double.NaN);
                    topLine.Add(double.NaN);
                    bottomLine.Add(double.NaN);
                }
                else
                {
                    // The time coordinate is the index i, not a count of valid points, so a NaN
                    // gap leaves a hole in time rather than closing it up.
                    nActual++;
                    sumOfTime += i;
                    sumOfPrice += currentData;
                    sumOfTimeSquared += Math.Pow(i, 2);
                    sumOfPriceSquared += Math.Pow(currentData, 2);
                    sumOfPriceByTime += currentData * i;
                    if (method == LinearRegressionMethod.Quadratic)
                    {
                        partialSumOfTimeCubed += (double)i * i * i;
                        partialSumOfPrice += currentData * i * i;
                        partialSumOfTimeQuad += (double)i * i * i * i;
                    }

                    // nActual keeps growing while one point rolls off after each fit. As a result,
                    // every valid bar from the P-th onward is fitted on exactly P points: the P −
                    // 1 left over from the previous step plus the current one.
                    if (nActual >= P)
                    {
                        // A, B and C are the centered sums of squared time, squared price and
                        // their cross product. B can only go below zero through rounding when
                        // prices are nearly flat, so it is clamped.
                        A = sumOfTimeSquared - sumOfTime * sumOfTime / P;
                        B = sumOfPriceSquared - sumOfPrice * sumOfPrice / P;
                        if (B < 0) B = 0;
                        C = sumOfPriceByTime - sumOfTime * sumOfPrice / P;
                        if (method == LinearRegressionMethod.Quadratic)
                        {
                            D = partialSumOfTimeQuad - sumOfTimeSquared * sumOfTimeSquared / P;
                            E = partialSumOfTimeCubed - sumOfTime * sumOfTimeSquared / P;
                            F = partialSumOfPrice - sumOfPrice * sumOfTimeSquared / P;

                            // D, E and F are the matching centered sums for the squared time term.
                            // The fit solves the two-by-two system [A E; E D]·[slope; H] = [C; F]
                            // by Cramer's rule, with determinant G and H as the coefficient of i
                            // squared.
                            G = (A * D - E * E);
                            slope = (C * D - F * E) / G;
                            H = (F * A - C * E) / G;

                            // Y is the constant term, taken from the means of price, time and time
                            // squared. standErr is the expanded sum of squared residuals of Y +
                            // slope·i + H·i² over the window, divided by P − 3 for three fitted
                            // coefficients.
                            Y = sumOfPrice / P - slope * (sumOfTime / P) - H * (sumOfTimeSquared / P);
                            standErr = (sumOfPriceSquared - 2 * Y * sumOfPrice - 2 * slope * sumOfPriceByTime - 2 * H * partialSumOfPrice + 2 * Y * slope * sumOfTime + 2 * Y * H * sumOfTimeSquared + 2 * slope * H * partialSumOfTimeCubed + Y * Y * P + slope * slope * sumOfTimeSquared + H * H * partialSumOfTimeQuad) / (P - 3);
                        }
                        else
                        {
                            // Example with prices 1, 2, 3 at indexes 0 to 2 and P = 3: A = 5 − 9/3
                            // = 2 and C = 8 − 18/3 = 2, so slope is 1 and Y = 2 − 1 = 1,
                            // predicting 3 at i = 2. B = 14 − 12 = 2 gives standErr (2 − 4/2)/1 =
                            // 0, so both bands become NaN for that bar.
                            slope = C / A;
                            Y = sumOfPrice / P - slope * (sumOfTime / P);
                            standErr = (B - C * C / A) / (P - 2);
                        }
                        // A negative value can only come from rounding, so it is treated as a
                        // perfect fit. deviation is recomputed here for every fitted bar.
                        if (standErr < 0) standErr = 0; else standErr = Math.Sqrt(standErr);
                        deviation = parameters.Sigmas * standErr;
                        // The prediction is taken at the current bar's own index, so the drawn
                        // line joins the end points of successive windows rather than showing any
                        // one window's fit.
                        if (method == LinearRegressionMethod.Quadratic)
                            predictedY = slope * i + H * i * i + Y;
                        else
                            predictedY = slope * i + Y;
                        resultLine.Add(predictedY);
                        // Zero deviation draws no band for this bar. It comes from a perfect fit,
                        // or from a Sigmas of 0 when Confidence is below 50.
                        if (deviation != 0)
                        {
                            topLine.Add(predictedY + deviation);
                            bottomLine.Add(predictedY - deviation);
                        }
                        else
                        { // no valid signal produced
                            topLine.Add(double.NaN);
                            bottomLine.Add(double.NaN);
                        }

                        // Update and offset index
                        do
                        {
                            // Rolls off the oldest valid point. NaN entries are skipped, the
                            // point's value is left in F and its index in remove, and its
                            // contribution is subtracted from each sum. The window then holds P −
                            // 1 points ready for the next bar. F is reused here and no longer
                            // holds the quadratic cross sum.
                            F = inputLine[nextValidIndex++];
                            remove++;
                        } while (double.IsNaN(F));
                        sumOfTime -= remove;
                        sumOfPrice -= F;
                        sumOfTimeSquared -= Math.Pow(remove, 2);
                        sumOfPriceSquared -= Math.Pow(F, 2);
                        sumOfPriceByTime -= F * remove;
                        if (method == LinearRegressionMethod.Quadratic)
                        {
                            partialSumOfTimeCubed -= (double)remove * remove * remove;
                            partialSumOfTimeQuad -= (double)remove * remove * remove * remove;
                            partialSumOfPrice -= F * remove * remove;
                        }
                    }
                    else if (nActual > P)
                    {
                        if (method == LinearRegressionMethod.Quadratic)
                        {
                            // Time rolled off, but still valid regression line exists
                            predictedY = slope * i + H * i * i + Y;
                        }
                        else
                        {
                            // Time rolled off, but still valid regression line exists
                            predictedY = slope * i + Y;
                        }
                        resultLine.Add(predictedY);
                        if (deviation != 0)
                        {
                            topLine.Add(predictedY + deviation);
                            bottomLine.Add(predictedY - deviation);
                        }
                        else
                        { // no valid signal produced
                            topLine.Add(double.NaN);
                            bottomLine.Add(double.NaN);
                        }
                    }
                    else
                    { // no valid signal produced
                        resultLine.Add(double.NaN);
                        topLine.Add(double.NaN);
                        bottomLine.Add(double.NaN);
                    }
                }
            }
            // assign study lines that will be plotted
            this.TopLine.DataArray = topLine;
            // The band lines are set here as a side effect, while Calculate assigns the returned
            // regression line to the main line.
            this.BottomLine.DataArray = bottomLine;
            return resultLine;
        }//CalcLRContinuous

        /// <summary>
        /// Calculates the linear regression study values
        /// </summary>
        /// <param name="inputLine">The collection of data</param>
        /// <returns>The result vector for the study values</returns>
        private IList<double> CalcLRLinear(IList<double> inputLine)
        {
            // Gathers the most recent Period valid points by walking backward from the end and
            // fits one line through them, with the 1-based bar position as time. It then evaluates
            // that single line at every index, including bars before the window and after the last
            // price. For Log the fit is done on base-10 logarithms and mapped back, which makes
            // the line an exponential curve with multiplicative bands. The method also builds the
            // signal line. Null input returns null.
            if (inputLine == null)
                return null;

            int nValid = 0;
            double inputData, tempData, Y0;
            double A = 0, B = 0, C = 0, D = 0, E = 0, F = 0, G = 0, H = 0, I = 0, J = 0, Z = 0;
            double upperData, lowerData, signalData;
            double tTOP = double.NaN, tLOW = double.NaN, tPRC = double.NaN, tREG = double.NaN;
            Y0 = 0;

            int inputSize = inputLine.Count;
            // allocate dynamic (system heap) memory
            List<double> resultLine = new List<double>(inputSize);
            List<double> topLine = new List<double>(inputSize);
            List<double> bottomLine = new List<double>(inputSize);
            List<double> signalLine = new List<double>(inputSize);
            LinearRegressionParameters parameters = (LinearRegressionParameters)this.Parameters;
            LinearRegressionMethod method = parameters.Method;

            double period = parameters.Period;
            double confidence = parameters.Sigmas;

            for (int i = inputSize - 1; i >= 0; i--)
            {
                inputData = inputLine[i];
                // In Log mode a zero or negative price has no logarithm, so it is treated as
                // missing and does not count toward Period.
                if (method == LinearRegressionMethod.Log && inputData <= 0)
                {
                    inputData = double.NaN; // fix-up bad data
                }
                else if (!double.IsNaN(inputData))
                {
                    // Time is the 1-based position here and again when the line is evaluated
                    // below, so index 0 is time 1 in both places.
                    var eX = i + 1;
                    // transform data
                    if (method == LinearRegressionMethod.Log) inputData = Math.Log10(inputData);
                    F += eX;
                    B += inputData;
                    G += Math.Pow(eX, 2);
                    J += Math.Pow(inputData, 2);
                    E += inputData * eX;
                    nValid++;
                    // Stops once Period valid points are collected. If the series has fewer, all
                    // of them are used, and nValid rather than Period is the divisor.
                    if (nValid >= period) break;
                }
            }

            // With no valid point nothing is computed, and all three lines built here, plus the
            // returned line, are left as empty lists.
            if (nValid > 0)
            {
                // Uses the same centered-sum formulas as the rolling fit: slope Z is C/A,
                // intercept Y0 comes from the means, and H is the residual standard error with
                // nValid − 2 degrees of freedom.
                A = G - F * F / nValid;
                D = J - B * B / nValid;
                if (D < 0) D = 0;
                Z = (E - F * B / nValid) / A;
                Y0 = B / nValid - Z * (F / nValid);
                C = E - B * F / nValid;
                H = (D - C * C / A) / (nValid - 2);
                if (H < 0) H = 0; else H = Math.Sqrt(H);

                I = 0;
                if (confidence != 0) I = confidence * H;

                switch (method)
                {
                    case LinearRegressionMethod.Log:
                        Z = Math.Pow(10, Z);
                        Y0 = Math.Pow(10, Y0);
                        // The guard keeps a zero width at 0 instead of 10^0 = 1, so the I != 0
                        // test below still means no band.
                        if (I != 0) I = Math.Pow(10, I);
                        break;
                }

                // Calculate the study values
                for (int i = 0; i < inputLine.Count; ++i)
                {
                    var eX = i + 1;
                    tempData = 0;
                    switch (method)
                    {
                        case LinearRegressionMethod.Linear:
                            tempData = Z * eX + Y0;
                            break;
                        case LinearRegressionMethod.Log:
                            tempData = Y0 * Math.Pow(Z, eX);
                            break;
                    }
                    resultLine.Add(tempData);
                    // Bands are a fixed offset above and below the line for Linear, and a fixed
                    // ratio around it for Log.
                    if (I != 0)
                    {
                        switch (method)
                        {
                            case LinearRegressionMethod.Linear:
                                topLine.Add(tempData + I);
                                bottomLine.Add(tempData - I);
                                break;
                            case LinearRegressionMethod.Log:
                                topLine.Add(tempData * I);
                                bottomLine.Add(tempData / I);
                                break;
                        }
                    }
                    else
                    { // no valid signal produced
                        topLine.Add(double.NaN);
                        bottomLine.Add(double.NaN);
                    }

                    inputData = inputLine[i];
                    upperData = topLine[i];
                    lowerData = bottomLine[i];
                    tempData = resultLine[i];

                    // Codes compare this bar with the previous bar's values held in tPRC, tTOP,
                    // tLOW and tREG, and the first test that matches wins. 4 means price moved
                    // from at or below the lower band to above it; 3 from at or above the line to
                    // below it; 2 from at or below the line to above it; 1 from at or below the
                    // upper band to above it; 0 is anything else. Bar 0 always gets 0. A NaN band
                    // makes its test false. Since 2 is tested before 1, a jump from under the line
                    // to over the upper band gives 2.
                    signalData = 0;
                    if (i > 0)
                    {
                        // Compute Signal
                        if (tPRC <= tLOW && inputData > lowerData)
                            signalData = 4;
                        else if (tPRC >= tREG && inputData < tempData)
                            signalData = 3;
                        else if (tPRC <= tREG && inputData > tempData)
                            signalData = 2;
                        else if (tPRC <= tTOP && inputData > upperData)
                            signalData = 1;
                        else signalData = 0; // OFF
                    }
                    // Each bar gets exactly one code, so the signal line, which is not drawn, is
                    // as long as the input.
                    signalLine.Add(signalData);

                    // update for next time
                    tPRC = inputData;
                    tTOP = upperData;
                    tLOW = lowerData;
                    tREG = tempData;
                }//for--step

            }//if (nValid > 0)

            // Bands and signal are set as side effects; when no point was valid all three are
            // empty lists.
            TopLine.DataArray = topLine;
            this.BottomLine.DataArray = bottomLine;
            this.SignalLine.DataArray = signalLine;
            return resultLine;
        }//CalcLRLinear

        #endregion

        // calculate sum of squares
        public static void CalculateSumOfSquares(IList<double> input
                                        , int period
                                        , ref List<double> validCounts      // Count of data points started
                                        , ref List<double> sumXs            // Sum of X values
                                        , ref List<double> sumYs            // Sum of Y values
                                        , ref List<double> sumXsquareds     // Sum of X values squared
                                        , ref List<double> sumYsquareds     // Sum of Y values squared
                                        , ref List<double> sumXYs )        // Sum of the XY products
        {
            // For each index, sums over a window of up to period valid points ending at that
            // index, walking backward and widening the window by one position for each NaN met. It
            // writes the count, the X and Y sums, their squares and the XY sum to six parallel
            // lists as long as the input. X is a position within the window, not the bar index.
            // The ref lists are replaced by new ones, not appended to.
            double partialSum = 0;
            // Null input sets all six outputs to null, which LinearRegressionIntercept checks for.
            if (input == null)
            {
                validCounts = sumXs = sumYs = sumXsquareds = sumYsquareds = sumXYs = null;
                return;
            }

            int inputLineCount = input.Count;
            int precompensation, wholecompensation;
            validCounts = new List<double>(inputLineCount); sumXs = new List<double>(inputLineCount); sumYs = new List<double>(inputLineCount);
            sumXsquareds = new List<double>(inputLineCount); sumYsquareds = new List<double>(inputLineCount); sumXYs = new List<double>(inputLineCount);
            for (int whole = 0; whole < inputLineCount; whole++)
            {
                // Indexes below period and NaN inputs produce NaN in all six lists, including the
                // count, so the first numeric output is at index period.
                double tempXObs, tempYObs, tempX, tempY, tempXsquared, tempYsquared, tempXY;

                // Skip calculation when invalid data found
                if (double.IsNaN(input[whole]) || whole < period)
                {
                    tempYObs = double.NaN;
                    tempX = double.NaN;
                    tempY = double.NaN;
                    tempXsquared = double.NaN;
                    tempYsquared = double.NaN;
                    tempXY = double.NaN;
                }
                else
                {
                    tempX = 0;
                    tempY = 0;
                    tempXsquared = 0;
                    tempYsquared = 0;
                    tempXY = 0;
                    wholecompensation = 0;
                    tempYObs = 0;
                    // Starting one above period makes the newest valid point decrement to X =
                    // period, with older points counting down from there.
                    tempXObs = period + 1;

                    // The window covers period positions plus one per NaN skipped, and stops at
                    // index 0, so near the start fewer than period points may be summed. Example
                    // with period 3 and input 5, 6, NaN, 8 at index 3: 8 gets X = 3, the NaN
                    // widens the window, 6 gets X = 2 and 5 gets X = 1. This gives count 3, sum X
                    // 6, sum Y 19, sum X² 14 and sum XY 41.
                    for (precompensation = whole; (precompensation >= 0) && (precompensation > whole - wholecompensation - period); --precompensation)
                    {
                        partialSum = input[precompensation];
                        // NaN indicates an invalid pattern observation (e.g., missing data)
                        if (!double.IsNaN(partialSum))
                        {
                            tempXObs--;
                            tempYObs++;
                            double curX;
                            // When the static flag is false, the newest point gets X = 1 and older
                            // points count up instead.
                            if (xSeriesDirectionPastToFuture)
                            {
                                curX = tempXObs;
                            }
                            else
                            {
                                curX = tempYObs;
                            }

                            // Update the observation table
                            tempX += curX;             // Regular X, Regular Y
                            tempY += partialSum;
                            tempXsquared += (curX * curX);   // Squared
                            tempYsquared += (partialSum * partialSum);
                            tempXY += (curX * partialSum);
                        }
                        else
                        {
                            ++wholecompensation;
                        }
                        --partialSum;
                    }//for i, j
                }

                // update the collections
                validCounts.Add(tempYObs);
                sumXs.Add(tempX);
                sumYs.Add(tempY);
                sumXsquareds.Add(tempXsquared);
                sumYsquareds.Add(tempYsquared);
                sumXYs.Add(tempXY);

            }//for-inputLen

        }//CalculateSumOfSquares

        /// <summary>
        /// Fits one least-squares line through the valid points from startIndex to endIndex. It
        /// returns a series as long as input, holding the fitted value inside that range and NaN
        /// outside it and at NaN inputs. Null input, or an endIndex past the last element, returns
        /// null.
        /// </summary>
        public static IList<double> SimplePoint2PointRegression(IList<double> input, int startIndex, int endIndex)
        {
            if (input == null) return null;
            if (endIndex > (input.Count - 1)) return null;
            List<double> resultLine = new List<double>(input.Count);
            // this simple case will return a new data that connects startIndex to endIndex without regression calc
            if (startIndex == endIndex)
            {
                // For a single point, only index endIndex receives a value: the input there, or
                // NaN if it is missing.
                for (int idx = 0; idx < input.Count; idx++)
                {
                    double temp = input[endIndex];
                    if (double.IsNaN(temp) || (idx > endIndex) || (idx < startIndex)) resultLine.Add(double.NaN);
                    else
                        resultLine.Add(temp);
                }
                return resultLine;
            }

            double tempX = 0, tempY = 0, tempXsquared = 0, tempYsquared = 0, tempXY = 0;
            int tempIntervalCount = 0;
            // Each NaN in the range extends the summing loop by one index, bounded by the input
            // length. The fit can therefore take in points after endIndex, while the result is
            // still blanked after endIndex.
            int validEndIndex = endIndex;
            // Calc the sigma's
            for (int i = startIndex; i <= validEndIndex && i < input.Count; i++)
            {
                double curData = input[i];
                if (!double.IsNaN(curData))
                {
                    tempX += i;             // Regular X
                    tempY += curData;       // Regular Y
                    tempXsquared += Math.Pow(i, 2);   // Squared
                    tempYsquared += Math.Pow(curData, 2);
                    tempXY += i * curData;
                    tempIntervalCount++;
                }
                else
                {
                    // Not a valid pattern observation, so ignore it by bumping up the endIndex
                    ++validEndIndex;
                }
            }

            // Means and centered sums divide by the valid count, and during the fit X is the
            // 0-based index. Example: input 2, 4, 6 from 0 to 2 gives sums X 3, Y 12, X² 5 and XY
            // 16, so slope is (16 − 12)/(5 − 3) = 2 and intercept is 4 − 1·2 = 2.
            double xiBar = tempX / tempIntervalCount;
            double yiBar = tempY / tempIntervalCount;
            double sumOfXisquared = tempXsquared - (Math.Pow(tempX, 2) / tempIntervalCount);
            double sumOfYisquared = tempYsquared - (Math.Pow(tempY, 2) / tempIntervalCount);
            // compute slope
            double slope = (tempXY - (tempX * tempY) / tempIntervalCount) / sumOfXisquared;
            // compute Y intercept
            double intercept = yiBar - (xiBar * slope);
            // generate the result line
            for (int i = 0; i < input.Count; i++)
            {
                double curData = input[i];
                if (double.IsNaN(curData) || (i > endIndex) || (i < startIndex))
                    resultLine.Add(double.NaN);
                else
                {
                    // add the compensation on 1 for i, cause in this simple algorithm
                    // i here represent the real distance from previous bar
                    var predictedData = slope * (i + 1) + intercept;
                    resultLine.Add(predictedData);
                }
            }
            return resultLine;
        }
        #endregion

        /// <summary>
        /// Sets the regression line, both bands and, when present, the signal line to NaN from
        /// startIndex up to but not including count. count is an end index, not a length, and every
        /// line must be at least that long.
        /// </summary>
        private void ReplaceNaN(int startIndex, int count)
        {
            for (int i = startIndex; i < count; i++)
            {
                this.Line.DataArray[i] = double.NaN;
                this.TopLine.DataArray[i] = double.NaN;
                this.BottomLine.DataArray[i] = double.NaN;
                // Only the Log and Linear path assigns the signal line, so it may be null after a
                // rolling fit.
                if (this.SignalLine.DataArray != null)
                    this.SignalLine.DataArray[i] = double.NaN;
            }
        }// ReplaceNaN

        #region Member data
        /// <summary>
        /// Public and static, so one setting applies to every CalculateSumOfSquares call in the
        /// process. True numbers window points from oldest to newest, with the newest at period.
        /// </summary>
        public static bool xSeriesDirectionPastToFuture = true;
        #endregion

    }//class
}//ns
