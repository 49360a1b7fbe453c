/*
 * Connects alternating swing highs and swing lows whose moves exceed a percentage threshold, drawn
 * over the price chart. Calculate chooses the high and low series, or one price series for both,
 * and turns Significance from a percent into a fraction. The static Calculate walks the bars once
 * with a state of none, long or short. It writes each pivot at its bar, blanks a pivot in place
 * through idxLast when a more extreme bar replaces it, and puts NaN on all other bars.
 */
using System;
using System.Collections.Generic;
using SelreVel.Windows.Media;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Zig-Zag indicator.
	/// </summary>
	[DataContract]
	[Overlay(true)]
	public class ZigZag : Study
	{
		private enum Position
		{
			None,
			Long,
			Short
		}

		public ZigZag()
			: base()
		{
			Parameters = new ZigZagParameters();
			Lines.Add(new StudyLine(Studies.Properties.Resources.Zz, 1, ThemeColor.AlternateAccent1, PlotType.Line, LineType.Connected));
		}

		public override void Calculate(StudyCache cache)
		{
			ZigZagParameters parameters = (ZigZagParameters)Parameters;
			if (parameters.SwingHighLow)
			{
				// Significance is a double, so 5 becomes 0.05.
				Line.DataArray = Calculate(GetDataSeries(cache, DataSeries.High), GetDataSeries(cache, DataSeries.Low), (double)(parameters.Significance / 100), parameters.ExtendToLastBar);
			}
			else
			{
				// The same price series serves as both high and low.
				Line.DataArray = Calculate(GetDataSeries(cache, parameters.Price), GetDataSeries(cache, parameters.Price), (double)(parameters.Significance / 100), parameters.ExtendToLastBar, parameters.SwingHighLow);
			}
		}

		/// <summary>
		/// Zigzag calculation.
		/// </summary>
		public static List<double> Calculate(IList<double> inputHigh, IList<double> inputLow, double significance, bool extendToLastBar, bool swingHighLowClose = false)
		{
			if (inputHigh == null || inputLow == null)
			{
				return null;
			}
			// Only bars present in both inputs are processed.
			int inputLength = Math.Min(inputHigh.Count, inputLow.Count);
			List<double> zigzag = new List<double>(inputLength);
			double last_swinghigh = double.NaN;
			double last_swinglow = double.NaN;
			Position position = Position.None;
			int idxLast = 0;
		    int lastDataPoint;
            // Finds the last index whose high is not NaN, stopping at 0; only that bar can receive
            // the extension point.
            for (lastDataPoint = inputLength - 1; lastDataPoint > 0 && double.IsNaN(inputHigh[lastDataPoint]); lastDataPoint--) { }
            
			for (int ii = 0; ii < inputLength; ii++)
			{
				if (double.IsNaN(inputHigh[ii]) || double.IsNaN(inputLow[ii]))
				{
					zigzag.Add(double.NaN);
				}
				else
				{
					if (position == Position.None)
					{
						// The first valid bar seeds both swing values and records its index, so it
						// can be back-filled once the first direction is confirmed.
						if (double.IsNaN(last_swinghigh) && double.IsNaN(last_swinglow))
						{
							last_swinglow = inputLow[ii];
							last_swinghigh = inputHigh[ii];
							zigzag.Add(double.NaN);
							idxLast = ii;
						}
						else if (ii > 0)
						{
							// These are the relative distances of this bar's low from the swing
							// high and of its high from the swing low; they are compared only when
							// swingHighLowClose is true.
							double highLowDiv = Math.Abs(inputLow[ii] - last_swinghigh) / last_swinghigh;
							double lowHighDiv = Math.Abs(inputHigh[ii] - last_swinglow) / last_swinglow;

							if (!swingHighLowClose || lowHighDiv > highLowDiv)
							{
								// Example: with swing low 100 and significance 0.05, a high of 105
								// or more writes 100 back at the seed bar, plots this high and
								// switches to long. When swingHighLowClose is false, the upward
								// test runs first and wins.
								if (inputHigh[ii] >= last_swinglow + (last_swinglow * significance))
								{
									zigzag[idxLast] = last_swinglow;
									position = Position.Long;
									last_swinghigh = inputHigh[ii];
									zigzag.Add(last_swinghigh);
									idxLast = ii;
									continue;
								}
							}
							
							// A low at least the significance below the swing high writes that
							// high back at the seed bar and starts a short run.
							if (inputLow[ii] <= last_swinghigh - (last_swinghigh * significance))
							{
								zigzag[idxLast] = last_swinghigh;
								position = Position.Short;
								last_swinglow = inputLow[ii];
								zigzag.Add(last_swinglow);
								idxLast = ii;
							}
							else
							{
								zigzag.Add(double.NaN);
							}
						}
					}
					else if (position == Position.Long)
					{
						// Reversal: with swing high 120 and significance 0.05, a low of 114 or
						// less starts a short leg at this bar. The high already stays at idxLast.
						if (inputLow[ii] <= last_swinghigh - (last_swinghigh * significance))
						{
							//position change
							position = Position.Short;
							last_swinglow = inputLow[ii];
							zigzag.Add(last_swinglow);
							idxLast = ii;
						}
						else if (inputHigh[ii] > last_swinghigh)
						{
							// A higher high replaces the current pivot, so the earlier point is
							// erased and only the extreme remains.
							zigzag[idxLast] = double.NaN;
							//adjust
							last_swinghigh = inputHigh[ii];
							zigzag.Add(last_swinghigh);
							idxLast = ii;
						}
						else if (ii == lastDataPoint && extendToLastBar)
						{
							// On the last valid bar, with no reversal or new high, the low is
							// added as a provisional endpoint.
							zigzag.Add(inputLow[ii]);
						}
						else
						{
							zigzag.Add(double.NaN);
						}
					}
					else // position == Short
					{
						// Mirror of the long case: a rise of at least the significance above the
						// swing low reverses, and a lower low replaces the pivot.
						if (inputHigh[ii] >= last_swinglow + (last_swinglow * significance))
						{
							//position change
							position = Position.Long;
							last_swinghigh = inputHigh[ii];
							zigzag.Add(last_swinghigh);
							idxLast = ii;
						}
						else if (inputLow[ii] < last_swinglow)
						{
							zigzag[idxLast] = double.NaN;
							//adjust
							last_swinglow = inputLow[ii];
							zigzag.Add(last_swinglow);
							idxLast = ii;
						}
						else if (ii == lastDataPoint && extendToLastBar)
						{
							zigzag.Add(inputHigh[ii]);
						}
						else
						{
							zigzag.Add(double.NaN);
						}
					}
				}
			}
			return zigzag;
		}
	}
}
