/*
 * Computes the Money Flow Index from the cache's average and volume series, with dashed reference
 * lines at 80 and 20. A first pass splits each bar's price × volume into positive or negative
 * money flow according to whether the price rose from the previous valid bar. A second pass sums
 * each kind over the last period valid bars and turns their ratio into a 0 to 100 value. The extra
 * overload lets another study supply the parameters, which must be PeriodParameters or a subclass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelreVel.Utilities;
using SelreVel.Logging;
using SelreVel.Windows.Media;
using SelreVel.Core.API.Price;

namespace SelreVel.Studies
{
    [DataContract]
    public class MoneyFlowIndex : Study
    {
        public MoneyFlowIndex()
            : base()
        {
            Parameters = new PeriodParameters(14);
            DefaultScale = AspenScale.AspenScaleDecimal2;
            Lines.AddRange(new StudyLine[] 
            { 
                new StudyLine(Studies.Properties.Resources.Mfi, 1, ThemeColor.Dark4, PlotType.Line),
                new HorizontalLine(Studies.Properties.Resources.UpperLimit, 80, ThemeColor.Dark11, DashStyles.Dash),
                new HorizontalLine(Studies.Properties.Resources.LowerLimit, 20, ThemeColor.Dark11, DashStyles.Dash),
            });
        }

        /// <summary>
        /// Replaces this study's Parameters before calculating, so the change lasts after the call.
        /// </summary>
        public void Calculate(StudyCache cache, StudyParameters par)
        {

            this.Parameters = par;
            this.Calculate(cache);
        }



        public override void Calculate(StudyCache cache)
        {
            IList<double> aver = cache.AverageSeries;
            IList<double> volume = cache.VolumeSeries;

            if (aver == null || volume == null)
            {
                Line.DataArray = null;
                return;
            }
            int period = ((PeriodParameters)Parameters).Period;

            int i, j, m;
            int minCnt = Math.Min(aver.Count, volume.Count);
            List<double> mfi = new List<double>(minCnt);

            List<double> pmf = new List<double>(minCnt);
            List<double> nmf = new List<double>(minCnt);

            double priceVal;
            double preVal = double.NaN;
            // A NaN row is skipped with continue, so preVal stays at the last valid price and the
            // next valid bar is compared across the gap.
            for (i = 0; i < minCnt; ++i)
            {
                priceVal = aver[i];
                if (double.IsNaN(priceVal) || double.IsNaN(volume[i]))
                {
                    pmf.Add(double.NaN);
                    nmf.Add(double.NaN);
                    continue;
                }
                double moneyFlow = priceVal * volume[i];
                if (!double.IsNaN(preVal))
                {
                    // An unchanged price counts as negative flow, because only a strict rise takes
                    // the positive branch.
                    if (priceVal > preVal)
                    {
                        pmf.Add(moneyFlow);
                        nmf.Add(0);
                    }
                    else
                    {
                        pmf.Add(0);
                        nmf.Add(moneyFlow);
                    }
                }
                else
                {
                    // The first valid bar has no previous price, so it gets no flow.
                    pmf.Add(double.NaN);
                    nmf.Add(double.NaN);
                }

                preVal = priceVal;
            }

            for (i = 0; i < minCnt; ++i)
            {
                if (double.IsNaN(pmf[i]) || double.IsNaN(nmf[i]))
                {
                    mfi.Add(double.NaN);
                    continue;
                }

                m = 0;
                double p = 0;
                double n = 0;
                double t;
                int procCnt = 0;

                // Each NaN row met widens the window by one through m, so the loop still looks for
                // period valid rows.
                for (j = i; j >= 0 && j >= (i - period - m); j--)
                {
                    if (double.IsNaN(pmf[j]) || double.IsNaN(nmf[j]))
                    {
                        m++;
                        continue;
                    }
                    else
                    {
                        p += pmf[j];
                        n += nmf[j];
                        procCnt++;
                        if (procCnt == period)
                        {
                            break;
                        }
                    }
                }

                // Bars with fewer than period valid flows before them output NaN.
                if (procCnt < period)
                {
                    mfi.Add(double.NaN);
                    continue;
                }

                // For example, p = 300 and n = 100 give t = 3 and 100 − 100 / 4 = 75. If n is 0
                // and p is positive, t is infinite and the result is 100.
                t = p / n;
                mfi.Add(100 - 100 / (1 + t));

            }

            Line.DataArray = mfi;
        }
    }
}
