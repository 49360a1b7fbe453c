/*
 * Computes the positive and negative directional indicators from high, low and close series and
 * stores them as the two lines of the study. The static Calculate builds per-bar true range and
 * plus/minus directional movement, smooths each with the same moving-average settings, then
 * divides each smoothed movement by the smoothed range. The overload taking parameters replaces
 * Parameters before calculating, so the study keeps them afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	/// <summary>
	/// Represents a Directional Movement Index study
	/// </summary>
	[DataContract]
	public class DirectionalMovementIndex : Study
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public DirectionalMovementIndex()
		{
			Parameters = new DirectionalMovementParameters();

			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.AddRange(new[]
			{
				new StudyLine(Resources.DIPos, 1, ThemeColor.DarkGreen, PlotType.Line),
				new StudyLine(Resources.DINeg, 1, ThemeColor.DarkRed, PlotType.Line)
			});
		}

		/// <summary>
		/// Gets a "DI Positive" StudyLine object
		/// </summary>
		[Browsable(false)]
		public StudyLine Positive
		{
			// Relies on the constructor adding DI Positive first and DI Negative second;
			// reordering that AddRange swaps what Positive and Negative return.
			get { return Lines[0]; }
		}

		/// <summary>
		/// Gets a "DI Negative" StudyLine object
		/// </summary>
		[Browsable(false)]
		public StudyLine Negative
		{
			get { return Lines[1]; }
		}

		/// <summary>
		/// Calculates using the argument parameters.
		/// </summary>
		public void Calculate(StudyCache cache, StudyParameters par)
		{
			Parameters = par;
			Calculate(cache);
		}



		/// <summary>
		/// Calculates the Directional Movement Index, given a <see cref="StudyCache"/>
		/// </summary>
		/// <param name="cache">
		/// The <see cref="StudyCache"/> object that provides each <see cref="DataSeries"/>
		/// the helps calculate the values used by this <see cref="Study"/>
		/// </param>
		public override void Calculate(StudyCache cache)
		{
			List<double> pdm;
			List<double> ndm;

			Calculate(cache.HighSeries, cache.LowSeries, cache.CloseSeries,
					(DirectionalMovementParameters)Parameters, out pdm, out ndm);

			Positive.DataArray = pdm;
			Negative.DataArray = ndm;
		}


		/// <summary>
		/// Calculate Directional Movement Index
		/// </summary>
		public static void Calculate(IList<double> highs, IList<double> lows, IList<double> closes, DirectionalMovementParameters parms,
				out List<double> posDI, out List<double> negDI)
		{
			if (highs == null || lows == null || closes == null)
			{
				posDI = null;
				negDI = null;
				return;
			}

			// count, taken from MathEx.Min over the three series lengths, bounds both loops and
			// sizes every list below.
			var count = MathEx.Min(highs.Count, lows.Count, closes.Count);

			var dips = new List<double>(count);
			var pDirs = new List<double>(count);
			var ndirs = new List<double>(count);

			// Previous bar's close, high and low. They are NaN until the first complete bar and
			// advance only on complete bars, so a bar with a NaN field is skipped and the next bar
			// is compared against the last complete one.
			double yc = double.NaN;
			double yhg = double.NaN;
			double ylw = double.NaN;

			for (int i = 0; i < count; i++)
			{
				double c = closes[i], hg = highs[i], lw = lows[i];
				double dip, ndir, pdir;

				if (!double.IsNaN(c) && !double.IsNaN(hg) && !double.IsNaN(lw))
				{
					if ((!double.IsNaN(yc)) && (!double.IsNaN(yhg)) && (!double.IsNaN(ylw)))
					{
						// True range is the largest of high minus low, high minus previous close,
						// and previous close minus low; for high 12, low 10 and previous close 9
						// this gives max(2, 3, -1) = 3.
						double mx1 = hg - lw;
						double mx2 = hg - yc;
						double mx3 = yc - lw;
						if (mx2 > mx1)
							mx1 = mx2;

						if (mx3 > mx1)
							mx1 = mx3;

						dip = mx1;

						var tempD = hg - yhg;
						var tempND = ylw - lw;

						// Only the larger of the up move and down move counts, and only when it is
						// not negative; equal moves or an inside bar give both 0. With high 12
						// over previous high 11 (up 1) and low 10 under previous low 10.5 (down
						// 0.5), plus DM is 1 and minus DM is 0.
						if (tempD > tempND && tempD >= 0)
						{
							pdir = tempD;
							ndir = 0;
						}
						else if (tempND > tempD && tempND >= 0)
						{
							pdir = 0;
							ndir = tempND;
						}
						else
						{
							pdir = ndir = 0;
						}

					}
					else
					{
						// The first complete bar has no previous bar, so all three values are NaN
						// there.
						dip = pdir = ndir = double.NaN;
					}

					yc = c;
					yhg = hg;
					ylw = lw;
				}
				else
				{
					dip = pdir = ndir = double.NaN;
				}

				pDirs.Add(pdir);
				ndirs.Add(ndir);
				dips.Add(dip);
			}

			var dipma = MovingAverage.CalculateMovingAverage(dips, parms.AverageType, parms.Period,
					parms.Delay, parms.GapFill);

			var pdma = MovingAverage.CalculateMovingAverage(pDirs, parms.AverageType, parms.Period,
					parms.Delay, parms.GapFill);

			var ndma = MovingAverage.CalculateMovingAverage(ndirs, parms.AverageType, parms.Period,
					parms.Delay, parms.GapFill);

			List<double> plist = new List<double>(count);
			List<double> nlist = new List<double>(count);

			for (int i = 0; i < count; i++)
			{
				var den = dipma[i];

				// A NaN or zero smoothed range gives NaN for both indicators instead of dividing
				// by it.
				if (!double.IsNaN(den) && den != 0)
				{
					plist.Add((pdma[i] / den) * 100);
					nlist.Add((ndma[i] / den) * 100);
				}
				else
				{
					plist.Add(double.NaN);
					nlist.Add(double.NaN);
				}
			}

			posDI = plist;
			negDI = nlist;

			// The intermediate lists are emptied after use; the outputs are the separate plist and
			// nlist, so this does not touch the results.
			if (dips != null)
			{
				dips.Clear();
				dips = null;
			}
			if (pDirs != null)
			{
				pDirs.Clear();
				pDirs = null;
			}
			if (ndirs != null)
			{
				ndirs.Clear();
				ndirs = null;
			}
			if (dipma != null)
			{
				dipma.Clear();
				dipma = null;
			}
			if (pdma != null)
			{
				pdma.Clear();
				pdma = null;
			}
			if (ndma != null)
			{
				ndma.Clear();
				ndma = null;
			}
		}

	}
}
