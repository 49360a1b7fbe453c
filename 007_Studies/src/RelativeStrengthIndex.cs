using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	/// <summary>
	/// Relative Strength Index.
	/// </summary>
	[DataContract]
	[ApplicationCategory("OverboughtOversold")]
	[TypeCategory("Indexes")]
	public class RelativeStrengthIndex : Study
	{
		/// <summary>
		/// Relative Strength Index
		/// </summary>
		public RelativeStrengthIndex()
		{
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Parameters = new RelativeStrengthIndexParameters();

			Lines.AddRange(new[]
			{
				new StudyLine(Resources.Rsi, 1, ThemeColor.StudyCandleLine0, PlotType.Line),
				new HorizontalLine(Resources.UpperLimit, 70, ThemeColor.StudyGridLine, DashStyles.Dash),
				new HorizontalLine(Resources.LowerLimit, 30, ThemeColor.StudyGridLine, DashStyles.Dash)
			});
		}

		/// <summary>
		/// Calculate overloand for use by PluginFunctions so that a new RelativeStrengthIndex study doesn't have to be created to calculate the RSI
		/// with caluclation parameters that are different than those set in the parameters for the RelativeStrengthIndex study.
		/// </summary>
		/// <param name="cache"></param>
		/// <param name="par"></param>
		public void Calculate(StudyCache cache, StudyParameters par)
		{
			// The passed parameters replace Parameters for good, so later plain Calculate calls
			// use them too. They must be RelativeStrengthIndexParameters or the cast in Calculate
			// throws.
			Parameters = par;
			Calculate(cache);
		}

		/// <summary>
		/// Calculate.
		/// </summary>
		/// <param name="cache">The cache.</param>
		public override void Calculate(StudyCache cache)
		{
			RelativeStrengthIndexParameters parms = (RelativeStrengthIndexParameters) Parameters;
			Line.DataArray = Calculate(cache.GetDataSeries(this, parms.Price), parms.Period);
		}

		/// <summary>
		/// Calculate a Relative Strength Index from any set of data.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="period"></param>
		/// <returns></returns>
		public static IList<double> Calculate(IList<double> input, int period)
		{
			if (input == null)
			{
				return null;
			}

			int count = input.Count;
			List<double> data = new List<double>(count);
			// Decay factor for the running sums. Period 14 gives 1 - 1/14 ≈ 0.9286. period must
			// not be zero.
			double alpha = 1.0 - (1.0 / period);
			int newBars = 0;
			double sump = 0;
			double sumn = 0;
			double last = 0;

			for (int i = 0; i < count; ++i)
			{
				double value = input[i];
				double qq;
				if (!double.IsNaN(value))
				{
					// newBars counts valid values only. The first valid value only seeds last.
					if (newBars++ > 0)
					{
						if (value > last)
						{
							sump = sump + (value - last);
						}
						else if (value < last)
						{
							sumn = sumn + (last - value);
						}

						// Output starts once more than period valid values are seen. With 14, the
						// first value is on the 15th valid bar.
						if (newBars > period)
						{
							qq = sump + sumn; 
							// If both sums are zero the result stays 0 rather than dividing by
							// zero.
							if (qq != 0)
							{
								// Example: sump 6 and sumn 2 give 100 * 6 / 8 = 75.
								qq = 100.0 * sump / qq; // keep it zero
							}
							// Decay comes after the output, so the current bar counts at full
							// weight. Older moves fade geometrically rather than leaving a fixed
							// window.
							sump = sump * alpha;
							sumn = sumn * alpha;
						}
						else
						{
							qq = double.NaN;
						}
					}
					else
					{
						qq = double.NaN;
					}

					// Only valid values update last, so NaN gaps are bridged.
					last = value;
				}
				else
				{
					qq = double.NaN;
				}

				data.Add(qq);
			}

			return data;
		}
	}
}
