/*
 * Builds five Ichimoku lines from highs, lows and closes. Two are high-low midpoints over Period1
 * and Period2. Two more are their average and a Period3 midpoint, each shifted by Period2. The
 * last is the closes shifted by minus Period2. Every line is reset before each run, so a missing
 * input leaves them empty, and the overload taking parameters lets another study reuse this
 * calculation with its own settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Utilities;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	[Overlay(true)]
	public class IchimokuClouds : Study
	{
		/// <summary>
		/// Indexes into Lines, matching the order in which the constructor adds the lines.
		/// </summary>
		private const int tenkanSen = 0;
		private const int kijunSen = 1;
		private const int senkouSpanA = 2;
		private const int senkouSpanB = 3;
		private const int chinkouSpan = 4;

        public IchimokuClouds()
        {
            Parameters = new IchimokuParameters(9, 26, 52);
            Lines.AddRange(new StudyLine[]
            {
                new StudyLine(Resources.Tkn, 1, ThemeColor.ColorBrush8, PlotType.Line),
                new StudyLine(Resources.Kjn, 1, ThemeColor.ColorBrush10, PlotType.Line),
                new StudyLine(Resources.SenA, 1, ThemeColor.ColorBrush12, PlotType.Line),
                new StudyLine(Resources.SenB, 1, ThemeColor.ColorBrush13, PlotType.Line),
                new StudyLine(Resources.Cnu, 1, ThemeColor.ColorBrush23, PlotType.Line)
            });
        }

        [Browsable(false)]
        public StudyLine TenkanSen
        {
            get
            {
                return Lines[tenkanSen];
            }
        }

        [Browsable(false)]
        public StudyLine KijunSen
        {
            get
            {
                return Lines[kijunSen];
            }
        }

        [Browsable(false)]
        public StudyLine SenkouSpanA
        {
            get
            {
                return Lines[senkouSpanA];
            }
        }

        [Browsable(false)]
        public StudyLine SenkouSpanB
        {
            get
            {
                return Lines[senkouSpanB];
            }
        }

        [Browsable(false)]
        public StudyLine ChinkouSpan
        {
            get
            {
                return Lines[chinkouSpan];
            }
        }

		/// <summary>
		/// Replaces Parameters before computing; the object must be an IchimokuParameters, or the
		/// cast in Calculate throws.
		/// </summary>
		public void Calculate(StudyCache cache, StudyParameters par)
		{
            Parameters = par;
		    Calculate(cache);
		}

		public override void Calculate(StudyCache cache)
		{
            // Clearing first means the early return leaves no stale data from a previous run.
            Line.DataArray = null;
            TenkanSen.DataArray = null;
            KijunSen.DataArray = null;
            SenkouSpanA.DataArray = null;
            SenkouSpanB.DataArray = null;
            ChinkouSpan.DataArray = null;

		    if (cache.HighSeries == null || cache.LowSeries == null || cache.CloseSeries == null)
		    {
		        return;
		    }

		    var parms = (IchimokuParameters)Parameters;
            // Each value is the midpoint of Function.RMax of highs and Function.RMin of lows; if
            // they give 12 and 8 at a bar, the value is 10.
            TenkanSen.DataArray = CalcIchiAvg(cache.HighSeries, cache.LowSeries, parms.Period1);
            KijunSen.DataArray = CalcIchiAvg(cache.HighSeries, cache.LowSeries, parms.Period2);

            // This must follow the two assignments above, since it reads their DataArray.
            SenkouSpanA.DataArray = CalcSenkouSpanA(TenkanSen.DataArray, KijunSen.DataArray, parms.Period2);
            // Senkou B is the Period3 midpoint, shifted by Period2 through the same call that
            // Senkou A uses.
            SenkouSpanB.DataArray = Function.ShiftAndPreserveArray(CalcIchiAvg(cache.HighSeries, cache.LowSeries, parms.Period3), parms.Period2);
			ChinkouSpan.DataArray = Function.ShiftArray(cache.CloseSeries, -parms.Period2);
		}

		private IList<double> CalcIchiAvg(IList<double> highs, IList<double> lows, int period)
		{
			if (highs == null || lows == null)
			{
				return null;
			}
			
			IList<double> hArray = Function.RMax(highs, period);
			IList<double> lArray = Function.RMin(lows, period);
			
			// The output length is the shorter of the two arrays.
			int n = Math.Min(hArray.Count, lArray.Count);
			var outArray = new List<double>(n);

		    for (int i=0; i<n; i++)
			{
				outArray.Add((hArray[i] + lArray[i]) / 2);
			}
			
			return outArray;
		}

        private IList<double> CalcSenkouSpanA(IList<double> tArray, IList<double> kArray, int shift)
		{
			if (tArray == null || kArray == null)
			{
				return null;
			}
			
			int n = Math.Min(tArray.Count, kArray.Count);
			var tmpArray = new List<double>(n);

			for (int i=0; i<n; i++)
			{
				tmpArray.Add((tArray[i] + kArray[i]) / 2);
			}
			
			// The average is computed unshifted, then shifted by the Period2 value passed from
			// Calculate.
			return Function.ShiftAndPreserveArray(tmpArray, shift);
		}
	}
}
