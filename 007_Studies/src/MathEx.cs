/*
 * Provides static min, max, sum and average helpers over variable argument lists, plus lookback
 * max/min searches over a series. Every method throws ArgumentNullException on a null array or
 * list. The double overloads skip NaN values, so a NaN never wins a comparison or enters a total.
 * Results on empty or all-NaN input differ by method: the int overloads, Sum and Avg return 0,
 * while the double Max and Min return NaN.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace SelreVel.Studies
{
    public static class MathEx
    {
        public static int Max(params int[] values)
        {
            if (values == null)
                throw new ArgumentNullException();

            // An empty argument list returns 0 rather than throwing.
            int max = values.Length > 0 ? values[0] : 0;
            for (int i = 1; i < values.Length; ++i)
            {
                if (values[i] > max)
                    max = values[i];
            }

            return max;
        }

        public static int Min(params int[] values)
        {
            if (values == null)
                throw new ArgumentNullException();

            int min = values.Length > 0 ? values[0] : 0;
            for (int i = 1; i < values.Length; ++i)
            {
                if (values[i] < min)
                    min = values[i];
            }

            return min;
        }

        public static double Max(params double[] values)
        {
            if (values == null)
                throw new ArgumentNullException();

            // Starting from NaN lets the first non-NaN value become the maximum. If every value is
            // NaN, or there are none, NaN is returned.
            double max = double.NaN;
            for (int i = 0; i < values.Length; ++i)
            {
                double v = values[i];

                if (!double.IsNaN(v))
                {
                    if (double.IsNaN(max) || v > max)
                        max = v;
                }
            }

            return max;
        }

        public static double Min(params double[] values)
        {
            if (values == null)
                throw new ArgumentNullException();

            double min = double.NaN;
            for (int i = 0; i < values.Length; ++i)
            {
                double v = values[i];

                if (!double.IsNaN(v))
                {
                    if (double.IsNaN(min) || v < min)
                        min = v;
                }
            }

            return min;
        }

        public static double Sum(params double[] values)
        {
            if (values == null)
                throw new ArgumentNullException();

            double sum = 0;
            for (int i = 0; i < values.Length; ++i)
            {
                double v = values[i];

                if (!double.IsNaN(v))
                    sum += v;
            }

            return sum;
        }

        public static double Avg(params double[] values)
        {
            if (values == null)
                throw new ArgumentNullException();

            double sum = 0;
            int cnt = 0;
            
            for (int i = 0; i < values.Length; ++i)
            {
                double v = values[i];

                if (!double.IsNaN(v))
                {
                    sum += v;
                    cnt++;
                }
            }

            // When there are no non-NaN values, the result is 0 rather than NaN.
            if (cnt <= 0)
                return 0;

            return sum / cnt;
        }

        /// <summary>
        /// Walks backward from start toward index 0 and takes the largest of up to period non-NaN
        /// values, seeded with input[start]. NaN entries are skipped without using up the period.
        /// For example, for [5, NaN, 7, 3] with start 3 and period 2, it reads 3 and then 7, and
        /// returns 7. The walk stops early at index 0 when there are fewer valid values.
        /// </summary>
        public static double FindMax(IList<double> input, int start, int period)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            if (start < 0 || start >= input.Count)
                throw new ArgumentOutOfRangeException("start");

            double maxVal = input[start];
            for (int i = start; i >= 0 && period > 0; --i)
            {
                double v = input[i];
                if (!double.IsNaN(v))
                {
                    period--;

                    if (v > maxVal)
                        maxVal = v;
                }
            }

            return maxVal;
        }

        /// <summary>
        /// This is the mirror of FindMax: it returns the smallest of up to period non-NaN values,
        /// counting backward from start.
        /// </summary>
        public static double FindMin(IList<double> input, int start, int period)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            if (start < 0 || start >= input.Count)
                throw new ArgumentOutOfRangeException("start");

            double minVal = input[start];
            for (int i = start; i >= 0 && period > 0; --i)
            {
                double v = input[i];
                if (!double.IsNaN(v))
                {
                    period--;

                    if (v < minVal)
                        minVal = v;
                }
            }

            return minVal;
        }
    }
}
