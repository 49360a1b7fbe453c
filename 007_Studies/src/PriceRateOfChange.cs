/*
 * Plots the percentage change of a chosen series against its value a set number of valid bars
 * earlier, coloured green above and red below a dashed zero line. The instance Calculate fetches
 * the series and period from the parameters and passes them to the static Calculate, which works
 * on any list and returns one output per input.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

using SelreVel.Core.API.Price;
using SelreVel.Windows;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	public class PriceRateOfChange : Study
	{
		public PriceRateOfChange()
			: base()
		{
			Parameters = new PriceRateOfChangeParameters();
			DefaultScale = AspenScale.AspenScaleDecimal3;
			Lines.AddRange(new StudyLine[] { 
        new StudyLine(
          Studies.Properties.Resources.Roc, 1.0, ThemeColor.Blue, PlotType.Line),
        new HorizontalLine(
          Studies.Properties.Resources.Zero, 0.0, ThemeColor.Gray, DashStyles.Dash)
      });

			Lines[0].UseDownColor = true;
			Lines[0].Color = ThemeColor.GreenThin;
			Lines[0].DownColor = ThemeColor.RedThin;
		}

		/// <summary>Calculate study series values</summary>
		public override void Calculate(StudyCache cache)
		{
			PriceRateOfChangeParameters param = ((PriceRateOfChangeParameters)Parameters);

			Line.DataArray = Calculate(
				cache.GetDataSeries(this, param.Price), 
				param.Period);

			Function.SetDisplayColor(Line, true);
		}

		public static IList<double> Calculate(IList<double> input, int period)
		{
			if (input == null)
				return null;

			int density = input.Count;
			List<double> output = new List<double>(density);

			int count = 0, index = 0;
			// count tracks how many non-NaN values have been seen, and index points at the oldest
			// value not yet used as a base, so NaN bars are neither counted nor used as a base.
			// With period 2 and input 10, NaN, 11, 12, the first three outputs are NaN and the
			// fourth is (12 - 10) / 10 * 100 = 20.
			for (int i = 0; i < density; i++)
			{
				double currentRaw = input[i];
				double currentValue;
				if (!double.IsNaN(currentRaw))
				{
					if (count++ >= period)
					{
						double oldRaw;
						do
						{
							oldRaw = input[index++];
						} while (double.IsNaN(oldRaw));

						// A zero base value gives NaN instead of a division by zero.
						if (oldRaw != 0.0)
						{
							currentValue = (currentRaw - oldRaw) / oldRaw * 100.0;
						}
						else
						{
							currentValue = double.NaN;
						}
					}
					else
						currentValue = double.NaN;
				}
				else
					currentValue = double.NaN;

				output.Add(currentValue);
			}

			return output;
		}
	}
}
