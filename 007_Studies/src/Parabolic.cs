/*
 * Computes a parabolic series from highs and lows. The static Calculate skips to the first valid
 * bar, then waits for a bar whose high and low move the same way, and follows that run until it
 * turns to fix a starting state and value. After that it steps bar by bar, pulling the value
 * toward the latest extreme by a growing factor and flipping state when price crosses it.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
	[DataContract]
	[Overlay(true)]
	public class Parabolic : Study
	{
	    private enum ParabolicState { Long, Short };
		public Parabolic()
		{
			Parameters = new ParabolicParameters();
			Lines.Add(new StudyLine(Studies.Properties.Resources.Parab, 1, ThemeColor.Navy, PlotType.Dots));
		}
        public void Calculate(StudyCache cache, StudyParameters par)
        {
            Parameters = par;
            Calculate(cache);
        }
		public override void Calculate(StudyCache cache)
		{
			ParabolicParameters p = (ParabolicParameters)Parameters;
			Line.DataArray = Calculate(cache.HighSeries, cache.LowSeries, p.Accelerator, p.Limit);
		}

		public static IList<double> Calculate(IList<double> highs, IList<double> lows, double accelerator, double limit)
		{
		    if (highs == null || lows == null)
		    {
                return null;
		    }
			int count = Math.Min(highs.Count, lows.Count);
	        List<double> result = new List<double>(count);
		    // This leading NaN shifts every value one bar later, so the value computed from bar i
		    // lands at index i+1 and the list holds count+1 entries.
		    result.Add(double.NaN);
			double high = double.NaN, low = double.NaN;
			int i = 0;
			while (i < count)
			{
				high = highs[i];
				low = lows[i];
				++i;
				if (!double.IsNaN(high) && !double.IsNaN(low))
				{
					break;
				}
			}
		    double ph, pl, dh = double.NaN, dl = double.NaN;
			// The break leaves i on the trending bar, so the next phase rereads it with a zero
			// difference. If no such bar is found, dh stays NaN and the else branch runs.
			while (i < count)
			{
				ph = highs[i];
				pl = lows[i];

				if (!(double.IsNaN(ph) || double.IsNaN(pl)))
				{
					dh = ph - high;
					dl = pl - low;
					high = ph;
					low = pl;
					if ((dh > 0 && dl > 0) || (dh < 0 && dl < 0))
					{
						break;
					}
				}
				++i;
			}
			double ep;
			bool firstEp = true;
			ParabolicState state;
			double af = accelerator, lowEp = 0, highEp = 0;
			// Example: highs 10, 11, 12, 11 with lows 9, 10, 11, 10 trend up from bar 1 and run
			// until bar 3's lower high; the state then starts as Short with the value 11.
			if (dh > 0)
			{
				while (i < count && dh >= 0)
				{
					ph = highs[i];
					pl = lows[i];
					if (!double.IsNaN(ph) && !double.IsNaN(pl))
					{
						dh = ph - high;
						high = ph;
						low = pl;
					}
					++i;
				}
				state = ParabolicState.Short;
				ep = high;
			}
			else
			{
				while (i < count && dl <= 0)
				{
					ph = highs[i];
					pl = lows[i];
					if (!double.IsNaN(ph) && !double.IsNaN(pl))
					{
						dl = pl - low;
						high = ph;
						low = pl;
					}
					++i;
				}
				state = ParabolicState.Long;
				ep = low;
			}
			for (int j = 0; j < i; j++)
			{
				result.Add(double.NaN);
			}
			for (; i < count; i++)
			{
				ph = highs[i];
				pl = lows[i];
				if (!(double.IsNaN(ph) || double.IsNaN(pl)))
				{
					// A flip sets firstEp, so the next valid bar restarts both extremes from its
					// own high and low.
					if (firstEp)
					{
						highEp = ph;
						lowEp = pl;
						firstEp = false;
					}
					if (state == ParabolicState.Long)
					{
						if (ep >= pl)
						{
							state = ParabolicState.Short;
							ep = (highEp > ph) ? highEp : ph;
							firstEp = true;
							af = accelerator;
						}
						else
						{
							if (ph > highEp)
							{
								highEp = ph;
								// The factor grows by Accelerator at each new extreme while it is
								// below Limit, and it resets to Accelerator on a flip.
								if (af < limit)
								{
									af += accelerator;
								}
							}
							ep += (highEp - ep) * af;

							// The value may not rise above the current or the previous bar's low;
							// when it does, it is clamped to the lower of the two.
							if (ep > pl || ep > low)
							{
								if (pl <= low)
								{
									ep = pl;
								}
								else
								{
									ep = low;
								}
							}
						}
					}
					else
					{
						if (ep <= ph)
						{
							state = ParabolicState.Long;
							ep = (lowEp < pl) ? lowEp : pl;
							firstEp = true;
							af = accelerator;
						}
						else
						{
							if (pl < lowEp)
							{
								lowEp = pl;
								if (af < limit)
								{
									af += accelerator;
								}
							}
							ep -= (ep - lowEp) * af;
							if (ep < ph || ep < high)
							{
								if (ph >= high)
								{
									ep = ph;
								}
								else
								{
									ep = high;
								}
							}
						}
					}
                    result.Add(ep);
				high = ph;
				low = pl;
				}
				else
				{
					result.Add(double.NaN);
				}
			}
			return result;
		}
	}
}
