/*
 * Provides static element-wise and rolling operations on price series held as IList<double>, plus
 * helpers that fill a StudyLine's AltColors and convert between feed and display prices. Most
 * array methods build a new List and leave the input unchanged. A NaN input gives NaN at the same
 * index, so gaps in the data stay gaps. Two-array operations use the shorter of the two lengths.
 * Most methods return null for a null input, while RMax, RMin and ShiftAndPreserveArray need a
 * non-null list. The color helpers read a line's DataArray and write AltColors on that same line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Core.API.Price;

namespace SelreVel.Studies
{
    /// <summary>
    /// Utility class for performing calculations to generate technical indicators.
    /// </summary>
    public static class Function
    {
        /// <summary>
        /// Takes the absolute value of the input array, and returns this value.
        /// </summary>
        public static List<double> Abs(IList<double> input)
        {
            if (input == null)
            {
                return null;
            }

            int count = input.Count;

            var output = new List<double>(count);
            int i;
            for (i = 0; i < count; i++)
            {
                if (double.IsNaN(input[i]))
                {
                    output.Add(double.NaN);
                }
                else
                {
                    output.Add(Math.Abs(input[i]));
                }
            }

            return output;
        }

        /// <summary>
        /// Maps null elements to NaN, populating elements in the array to the given value.
        /// </summary>
        public static List<double> CreateArray(IList<double> input, double value)
        {
            List<double> output = null;
            if (input != null)
            {
                output = new List<double>(input.Count);
                // Output keeps the input's length and NaN positions and fills every other slot
                // with value, e.g. [1, NaN, 3] with 5 gives [5, NaN, 5].
                foreach (double d in input)
                {
                    output.Add(Double.IsNaN(d) ? double.NaN : value);
                }
            }
            return output;
        }

        /// <summary>
        /// Maps null elements to NaN, populating elements in the array to the given value,
        /// and only in the given indexes.
        /// </summary>
        public static List<double> CreateArrayByPeriod(IList<double> input, double value,
            int startIndex, int endIndex)
        {
            List<double> output = null;
            if (input != null)
            {
                int count = input.Count;
                output = new List<double>(count);
                // Indexes before startIndex and after endIndex become NaN, and the inclusive range
                // between them gets value. The output matches the input's length only when 0 <=
                // startIndex and endIndex < input.Count; e.g. five inputs with start 1 and end 3
                // give [NaN, v, v, v, NaN].
                for (int i = 0; i < startIndex; i++)
                {
                    output.Add(double.NaN);
                }

                for (int i = startIndex; i <= endIndex; i++)
                {
                    output.Add(Double.IsNaN(input[i]) ? double.NaN : value);
                }

                for (int i = endIndex + 1; i < count; i++)
                {
                    output.Add(double.NaN);
                }
            }
            return output;
        }

        /// <summary>
        /// Shifts an array by the specified number of days.
        /// </summary>
        /// <param name="input">
        /// The array to be shifted.
        /// </param>
        /// <param name="shift">
        /// The number of days to shift the array by.  If negative, the array is shifted back by the
        /// number of days given, if positive, the array is shifted ahead by the number of days
        /// given.
        /// </param>
        public static IList<double> ShiftArray(IList<double> input, int shift)
        {
            // With no shift or an empty list, the same list object is returned rather than a new
            // one, so later changes to the result also change the input.
            if (input == null || shift == 0)
            {
                return input;
            }
            int count = input.Count;
            if (count == 0)
            {
                return input;
            }

            List<double> output = new List<double>(count + Math.Abs(shift));

            // Example with [a, b, c, d]: shift 2 starts i at -2, adds two NaNs and copies all
            // four, giving [NaN, NaN, a, b, c, d]. Shift -2 starts i at 2, copies c and d, and the
            // last loop pads two NaNs, giving [c, d, NaN, NaN]. So a positive shift lengthens the
            // list by shift while a negative one keeps its length.
            int i = -shift;
            for (; i < 0; i++)
            {
                output.Add(double.NaN);
            }

            for (; i < count; i++)
            {
                output.Add(input[i]);
            }

            i = shift;
            for (; i < 0; i++)
            {
                output.Add(double.NaN);
            }

            return output;
        }

        public static IList<double> ShiftAndPreserveArray(IList<double> input, int period)
        {
            // A positive period prepends period NaNs, e.g. 2 on [a, b, c, d] gives [NaN, NaN, a,
            // b, c, d]. A negative period shortens the result to Count + period and keeps the
            // leading values, e.g. -2 gives [a, b].
            int newCount = input.Count + period;

            List<double> output = new List<double>(newCount);

            for (int i = 0; i < newCount; i++)
            {
                if (period > 0 && i >= period)
                {
                    output.Add(input[i - period]);
                }
                else if (period < 0 && i < input.Count)
                {
                    output.Add(input[i]);
                }
                else
                {
                    output.Add(double.NaN);
                }
            }
            return output;
        }
        /// <summary>
        /// Returns a new array, where each element is the highest value over the previous 
        /// n number of days, where n is the first parameter.  
        /// This method will ignore NaN values.
        /// </summary>
        public static List<double> RMax(IList<double> input, int period)
        {
            // A NaN at j gives NaN at j. Otherwise the scan walks back from j and counts only
            // non-NaN values, so the window spans period valid bars rather than period indexes.
            // With [3, NaN, 5, 2] and period 2, index 2 sees 5 and, skipping the NaN, 3, giving 5.
            // A period of zero or less leaves each value unchanged.
            int count = input.Count;
            List<double> output = new List<double>(count);

            for (int j = 0; j < count; j++)
            {
                double max = input[j];

                if (!double.IsNaN(max))
                {
                    int nDay = 0;
                    for (int i = j; i >= 0 && nDay < period; i--)
                    {
                        double next = input[i];
                        if (!double.IsNaN(next))
                        {
                            nDay++;
                            if (next > max)
                            {
                                max = next;
                            }
                        }
                    }
                }
                output.Add(max);
            }

            return output;
        }

        /// <summary>
        /// Returns a new array, where each element is the lowest value over the previous 
        /// n number of days, where n is the first parameter.  
        /// This method will ignore NaN values.
        /// </summary>
        public static List<double> RMin(IList<double> input, int period)
        {
            // Same NaN-skipping window as RMax with the comparison reversed, so [3, NaN, 5, 2]
            // with period 2 gives [3, NaN, 3, 2].
            int count = input.Count;
            List<double> output = new List<double>(count);

            for (int j = 0; j < count; j++)
            {
                double min = input[j];

                if (!double.IsNaN(min))
                {
                    int nDay = 0;
                    for (int i = j; i >= 0 && nDay < period; i--)
                    {
                        double next = input[i];
                        if (!double.IsNaN(next))
                        {
                            nDay++;
                            if (next < min)
                            {
                                min = next;
                            }
                        }
                    }
                }
                output.Add(min);
            }

            return output;
        }

        /// <summary>
        /// Takes the input array each by the value specified by the power argument, and returns
        /// this array.
        /// </summary>
        /// <param name="input">
        /// The input array.
        /// </param>
        /// <param name="power">
        /// The value by which each element is to be raised to.
        /// </param>
        /// <returns>
        /// The new array.
        /// </returns>
        public static List<double> Power(IList<double> input, double power)
        {
            if (input == null)
            {
                return null;
            }
            List<double> output = new List<double>(input.Count);
            for (int i = 0; i < input.Count; i++)
            {
                if (double.IsNaN(input[i]))
                {
                    output.Add(double.NaN);
                }
                else
                {
                    // Math.Pow returns NaN for a negative base with a fractional power, so such
                    // elements end up NaN like missing ones.
                    output.Add(Math.Pow(input[i], power));
                }
            }
            return output;
        }

        /// <summary>
        /// Takes two arguments, each an array of doubles.  Adds corresponding
        /// elements of the two arrays and outputs the new array.
        /// </summary>
        /// <param name="termA">
        /// The first array.
        /// </param>
        /// <param name="termB">
        /// The second array.
        /// </param>
        public static List<double> Add(IList<double> termA, IList<double> termB)
        {
            if (termA == null || termB == null)
            {
                return null;
            }
            // The result is only as long as the shorter input; e.g. lengths 5 and 3 give three
            // sums, and the last two elements of the longer list are dropped.
            int count = Math.Min(termA.Count, termB.Count);
            var output = new List<double>(count);
            for (int i = 0; i < count; i++)
            {
                if (double.IsNaN(termA[i]) || double.IsNaN(termB[i]))
                {
                    output.Add(double.NaN);
                }
                else
                {
                    output.Add(termA[i] + termB[i]);
                }
            }
            return output;
        }

        public static List<double> Add(IList<double> input, double scalar)
        {
            if (input == null)
            {
                return null;
            }
            int count = input.Count;
            List<double> output = new List<double>(count);
            for (int i = 0; i < input.Count; i++)
            {
                if (double.IsNaN(input[i]))
                {
                    output.Add(double.NaN);
                }
                else
                {
                    output.Add(input[i] + scalar);
                }
            }
            return output;
        }

        public static List<double> Subtract(IList<double> termA, IList<double> termB)
        {
            if (termA == null || termB == null)
            {
                return null;
            }
            // Same length and NaN rules as the two-array Add: the shorter count wins, and a NaN on
            // either side gives NaN.
            int count = Math.Min(termA.Count, termB.Count);
            List<double> output = new List<double>(count);
            for (int i = 0; i < count; i++)
            {
                double valueA = termA[i];
                double valueB = termB[i];

                if (Double.IsNaN(valueA) || Double.IsNaN(valueB))
                {
                    output.Add(double.NaN);
                }
                else
                {
                    output.Add(valueA - valueB);
                }
            }
            return output;
        }

        public static List<double> Subtract(IList<double> termA, double scalar)
        {
            if (termA == null)
            {
                return null;
            }
            int count = termA.Count;
            List<double> output = new List<double>(count);
            for (int i = 0; i < termA.Count; i++)
            {
                if (double.IsNaN(termA[i]))
                {
                    output.Add(double.NaN);
                }
                else
                {
                    output.Add(termA[i] - scalar);
                }
            }
            return output;
        }

        /// <summary>
        /// Takes two arguments, each an array of doubles.  Multiplies corresponding
        /// elements of the two arrays and outputs the new array.
        /// </summary>
        /// <param name="termA">
        /// The first array.
        /// </param>
        /// <param name="termB">
        /// The second array.
        /// </param>
        public static List<double> Multiply(IList<double> termA, IList<double> termB)
        {
            if (termA == null || termB == null)
            {
                return null;
            }
            int count = Math.Min(termA.Count, termB.Count);
            List<double> output = new List<double>(count);
            for (int i = 0; i < count; i++)
            {
                if (Double.IsNaN(termA[i]) || Double.IsNaN(termB[i]))
                {
                    output.Add(double.NaN);
                }
                else
                {
                    output.Add(termA[i] * termB[i]);
                }
            }
            return output;
        }

        public static List<double> Multiply(IList<double> input, double scalar)
        {
            if (input == null)
            {
                return null;
            }
            int count = input.Count;
            List<double> output = new List<double>(count);
            for (int i = 0; i < input.Count; i++)
            {
                if (double.IsNaN(input[i]))
                {
                    output.Add(double.NaN);
                }
                else
                {
                    output.Add(input[i] * scalar);
                }
            }
            return output;
        }

        /// <summary>
        /// Divides termA by termB.  If corresponding numbers are NaN, or termB is 0, the resultant
        /// element will be NaN.  In addition, if termA is 0, the answer will automatically be NaN.
        /// </summary>
        public static List<double> Divide(IList<double> termA, IList<double> termB)
        {
            if (termA == null || termB == null)
            {
                return null;
            }
            int iCount = Math.Min(termA.Count, termB.Count);
            List<double> outList = new List<double>(iCount);
            for (int i = 0; i < iCount; i++)
            {
                // A zero divisor gives NaN instead of infinity, and with the zero-numerator branch
                // below, a ratio of 0 never appears in the output; e.g. [0, 6, 4] / [3, 0, 2]
                // gives [NaN, NaN, 2].
                if (Double.IsNaN(termA[i]) || Double.IsNaN(termB[i]) || termB[i] == 0)
                {
                    outList.Add(double.NaN);
                }
                else if (termA[i] == 0)
                {
                    outList.Add(double.NaN);
                }
                else
                {
                    outList.Add(termA[i] / termB[i]);
                }
            }
            return outList;
        }

        public static List<double> Divide(IList<double> input, double scalar)
        {
            if (input == null)
            {
                return null;
            }
            int count = input.Count;
            List<double> output = new List<double>(count);
            for (int i = 0; i < input.Count; i++)
            {
                // A zero scalar turns every element into NaN rather than producing infinity.
                if (double.IsNaN(input[i]) || scalar == 0)
                {
                    output.Add(double.NaN);
                }
                else
                {
                    output.Add(input[i] / scalar);
                }
            }
            return output;
        }

        public static List<double> Divide(double scalar, IList<double> input)
        {
            if (input == null)
            {
                return null;
            }
            int count = input.Count;
            List<double> output = new List<double>(count);
            for (int i = 0; i < input.Count; i++)
            {
                // Zero in either the element or the scalar yields NaN, so a result of 0 never
                // appears; e.g. 6 over [3, 0, NaN] gives [2, NaN, NaN].
                if (double.IsNaN(input[i]) || input[i] == 0 || scalar == 0)
                {
                    output.Add(double.NaN);
                }
                else
                {
                    output.Add(scalar / input[i]);
                }
            }
            return output;
        }

        /// <summary>
        /// Takes the square root of the given array.
        /// </summary>
        /// <param name="input">
        /// The array on which to operate.
        /// </param>

        public static List<double> Sqrt(IList<double> input)
        {
            if (input == null)
            {
                return null;
            }
            int count = input.Count;
            List<double> output = new List<double>(count);
            for (int i = 0; i < input.Count; i++)
            {
                if (double.IsNaN(input[i]))
                {
                    output.Add(double.NaN);
                }
                else
                {
                    // Math.Sqrt yields NaN for negative values, so they end up like missing data.
                    output.Add(Math.Sqrt(input[i]));
                }
            }
            return output;
        }

        /// <summary>
        /// A running summation of the last so many values in the input, specified by range.
        /// Ignores NaNs in the count.
        /// </summary>
        public static List<double> RangeSum(IList<double> input, int range)
        {
            if (input == null)
            {
                return null;
            }

            int nDay, nTotalDay;

            int inCount = input.Count;
            List<double> outList = new List<double>(inCount);
            double dValue;
            double dSumValue = 0;

            for (int j = 0; j < inCount; j++)
            {
                // A NaN input gives NaN output rather than a sum of the values around it.
                if (double.IsNaN(input[j]))
                {
                    outList.Add(double.NaN);
                    continue;
                }
                nDay = 0;
                dSumValue = 0;
                nTotalDay = 0;

                // The lower bound moves back one step for every NaN met, so the window covers
                // range non-NaN values, and near the start it sums fewer. With [1, NaN, 2, 3] and
                // range 2, index 3 sums 3 + 2 = 5; index 2 adds 2, meets the NaN, widens and adds
                // 1, giving 3; index 0 gives 1. A range of zero or less gives 0 for each non-NaN
                // bar.
                for (int i = j; i >= 0 && i > (j - range - nDay); i--)
                {
                    dValue = input[i];
                    if (double.IsNaN(dValue))
                    {
                        nDay++;
                    }
                    else
                    {
                        dSumValue += dValue;
                    }
                    nTotalDay++;
                }

                outList.Add(dSumValue);
            }
            return outList;
        }

        /// <summary>
        /// Scans the inclusive range startIndex..endIndex, cut off at the end of the list;
        /// startIndex must not be negative. A leading NaN is replaced by the next value, and later
        /// NaNs fail the comparison, so NaN is returned only for an empty or all-NaN range.
        /// Example: [NaN, 4, 7, 5] over 0..2 gives 7.
        /// </summary>
        public static double HighestHigh(IList<double> input, int startIndex, int endIndex)
        {
            if (input == null)
            {
                return double.NaN;
            }

            double d = double.NaN;

            for (int i = startIndex;
                i <= endIndex && i < input.Count;
                i++)
            {
                if (double.IsNaN(d))
                {
                    d = input[i];
                }
                else if (input[i] > d)
                {
                    d = input[i];
                }
            }

            return d;
        }
        /// <summary>
        /// Same scan as HighestHigh with the comparison reversed; [NaN, 4, 7, 5] over 1..3 gives 4.
        /// </summary>
        public static double LowestLow(IList<double> input, int startIndex, int endIndex)
        {
            if (input == null)
            {
                return double.NaN;
            }

            double d = double.NaN;

            for (int i = startIndex;
                i <= endIndex && i < input.Count;
                i++)
            {
                if (double.IsNaN(d))
                {
                    d = input[i];
                }
                else if (input[i] < d)
                {
                    d = input[i];
                }
            }

            return d;
        }

        /// <summary>
        /// Returns the slope of the array passed in, according to difference / elapsed time.
        /// </summary>
        public static List<double> Slope(IList<double> input, double period)
        {
            if (input == null)
            {
                return null;
            }
            int iCount = input.Count;
            List<double> outList = new List<double>(iCount);
            for (int i = 0; i < iCount; i++)
            {
                double dSlope;
                // The cast truncates a fractional period, e.g. 2.7 becomes 2, and earlier bars get
                // NaN because they have no bar that far back.
                if (i >= (int)period)
                {
                    double dLastValue = input[i];
                    if (double.IsNaN(dLastValue))
                    {
                        dSlope = double.NaN;
                    }
                    else
                    {
                        double dOldValue, dOldBarIndex;

                        double dNewBarIndex = i;
                        int nOldBarIndex = i - (int)period;

                        // get the last day that's not NaN.
                        do
                        {
                            dOldBarIndex = nOldBarIndex;
                            dOldValue = input[nOldBarIndex];
                            nOldBarIndex--;
                        } while (nOldBarIndex >= 0 && Double.IsNaN(dOldValue));
                        dSlope = (dLastValue - dOldValue) / (dNewBarIndex - dOldBarIndex);
                    }
                }
                else
                {
                    dSlope = double.NaN;
                }
                outList.Add(dSlope);
            }
            return outList;
        }

        /// <summary>
        /// Returns an array where where if the values of termA cross above the values in termB 
        /// between elements i and i-1, the number 1 populates array[i], and
        /// if termA crosses below termB, where termA <br/>
        /// has not crossed above termB either, -1 populates the array.
        /// If termA or termB are NaN, the returned array will have NaN for the corresponding element
        /// </summary>
        public static List<double> Cross(IList<double> termA, IList<double> termB)
        {
            if (termA == null || termB == null)
            {
                return null;
            }
            int COUNT = Math.Min(termA.Count, termB.Count);
            List<double> retValue = new List<double>(COUNT);

            double lastValA = double.NaN, lastValB = double.NaN;
            for (int i = 0; i < COUNT; i++)
            {
                double valA = termA[i];
                double valB = termB[i];

                if (Double.IsNaN(valA) || Double.IsNaN(valB))
                {
                    retValue.Add(double.NaN);
                }
                else if (Double.IsNaN(lastValA) || Double.IsNaN(lastValB))
                {
                    retValue.Add(double.NaN);
                }
                else if (lastValA <= lastValB && valA > valB)
                {
                    retValue.Add(1);
                }
                else if (lastValA >= lastValB && valA < valB)
                {
                    retValue.Add(-1);
                }
                else
                {
                    retValue.Add(0);
                }
                // Each side keeps its own last non-NaN value, so after a gap the next comparison
                // uses the most recent valid values rather than NaN.
                if (!Double.IsNaN(valA))
                {
                    lastValA = valA;
                }
                if (!Double.IsNaN(valB))
                {
                    lastValB = valB;
                }
            }
            return retValue;
        }

        public static void SetDisplayColor(StudyLine Line, bool isNumberCompare, int compareValue = 0)
        {
            try
            {
                if (Line.DataArray != null)
                {
                    // The list is seeded with one COLOR_UP entry, so in previous-bar mode index 0
                    // stays UP; an empty DataArray still leaves one entry in AltColors.
                    List<StudyLineModel.AltColorType> arrayDisplay = new List<StudyLineModel.AltColorType>() { StudyLineModel.AltColorType.COLOR_UP };

                    // Number mode starts at 0 and may overwrite the seed; previous-bar mode starts
                    // at 1 because it reads the element before i.
                    for (int i = isNumberCompare == true ? 0 : 1; i < Line.DataArray.Count; i++)
                    {
                        StudyLineModel.AltColorType color = StudyLineModel.AltColorType.COLOR_UP;
                        if (isNumberCompare == true)
                        {
                            // A comparison with NaN is false, so NaN bars are colored UP in both
                            // modes.
                            if (Line.DataArray[i] < compareValue)
                            {
                                color = StudyLineModel.AltColorType.COLOR_DOWN;
                            }
                        }
                        else if (Line.DataArray[i] < Line.DataArray[i - 1])
                        {
                            color = StudyLineModel.AltColorType.COLOR_DOWN;
                        }

                        if (i < arrayDisplay.Count)
                        {
                            arrayDisplay[i] = color;
                        }
                        else
                        {
                            arrayDisplay.Add(color);
                        }
                    }
                    Line.AltColors = arrayDisplay;
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new Exception whose message is the method tag
                // followed by the original stack trace.
                throw new Exception("[SetDisplayColor] " + ex.StackTrace);
            }
        }

        public static void SetDisplayColor(StudyLine Line, StudyLine Compareline)
        {
            try
            {
                if (Line.DataArray != null && Compareline.DataArray != null)
                {
                    List<StudyLineModel.AltColorType> arrayDisplay = new List<StudyLineModel.AltColorType>() { StudyLineModel.AltColorType.COLOR_UP };

                    for (int i = 0; i < Line.DataArray.Count; i++)
                    {
                        StudyLineModel.AltColorType color = StudyLineModel.AltColorType.COLOR_UP;

                        // A bar is DOWN only when the compare line has a non-NaN value at the same
                        // index and this line is below it; indexes past the compare line's end
                        // stay UP. Example: [5, 3, 2] against [4, 4] gives UP, DOWN, UP.
                        if (i < Compareline.DataArray.Count && !Double.IsNaN(Compareline.DataArray[i]) && Line.DataArray[i] < Compareline.DataArray[i])
                        {
                            color = StudyLineModel.AltColorType.COLOR_DOWN;
                        }

                        if (i < arrayDisplay.Count)
                        {
                            arrayDisplay[i] = color;
                        }
                        else
                        {
                            arrayDisplay.Add(color);
                        }
                    }
                    Line.AltColors = arrayDisplay;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("[SetDisplayColorLine] " + ex.StackTrace);
            }
        }

        public static void SetDisplayColorRisingFalling(StudyLine Line)
        {
            if (Line.DataArray != null)
            {
                List<StudyLineModel.AltColorType> arrayDisplay = new List<StudyLineModel.AltColorType>() { StudyLineModel.AltColorType.COLOR_UP };

                double previousValue = double.NaN;
                for (int i = 0; i < Line.DataArray.Count; i++)
                {
                    double nextValue = Line.DataArray[i];
                    StudyLineModel.AltColorType color = StudyLineModel.AltColorType.COLOR_UP;

                    // NaN bars get UP and do not update previousValue, so the next valid bar is
                    // compared with the last valid one.
                    if (!double.IsNaN(nextValue))
                    {
                        if (!double.IsNaN(previousValue))
                        {
                            // Non-negative values are UP when rising and LIGHT_UP otherwise;
                            // negative values are LIGHT_DOWN when rising and DOWN otherwise.
                            // Example: [2, 3, 1, -1, -0.5] gives UP, UP, LIGHT_UP, DOWN,
                            // LIGHT_DOWN.
                            if (nextValue >= 0)
                            {
                                color = nextValue > previousValue ? StudyLineModel.AltColorType.COLOR_UP : StudyLineModel.AltColorType.COLOR_LIGHT_UP;
                            }
                            else
                            {
                                color = nextValue > previousValue ? StudyLineModel.AltColorType.COLOR_LIGHT_DOWN : StudyLineModel.AltColorType.COLOR_DOWN;
                            }
                        }
                        else
                        {
                            // The first valid value has no predecessor, so it takes full UP or
                            // DOWN by its sign alone.
                            color = nextValue >= 0 ? StudyLineModel.AltColorType.COLOR_UP : StudyLineModel.AltColorType.COLOR_DOWN;
                        }
                        previousValue = nextValue;
                    }

                    if (i < arrayDisplay.Count)
                    {
                        arrayDisplay[i] = color;
                    }
                    else
                    {
                        arrayDisplay.Add(color);
                    }
                }
                Line.AltColors = arrayDisplay;
            }
        }
        /// <summary>
        /// Multiplies by Units and truncates toward zero; with Units 100, 0.257 gives 25. The
        /// decimal-to-int cast throws OverflowException when the product is outside the int range.
        /// </summary>
        public static int ComputeFeedPrice(decimal boxSize, AspenScale scale)
        {
            return (int)(boxSize * (decimal)scale.Units);
        }

        /// <summary>
        /// Divides by Units and rounds to NumDigits places using Math.Round's default
        /// round-half-to-even; with Units 100 and NumDigits 2, 25 gives 0.25. Math.Round throws
        /// when NumDigits is outside 0 to 15.
        /// </summary>
        public static double ComputeAspenPrice(double boxSize, AspenScale scale)
        {
            return Math.Round(boxSize / scale.Units, scale.NumDigits);
        }
    }
}
