using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.ComponentModel;

using SelreVel.Windows;
using SelreVel.Windows.Media;

using SelreVel.Core.API.Price;

namespace SelreVel.Studies
{
	/// <seealso cref="http://www.wisestocktrader.com/indicators/303317-projection-oscillator"/>
	[DataContract]
	public class ProjectionOscillator : Study
	{
		public ProjectionOscillator()
			: base()
		{
			// Create the parameter array
			Parameters = new ProjectionOscillatorParameters();

			DefaultScale = AspenScale.AspenScaleDecimal2;

			Lines.AddRange(new StudyLine[] { 
        new StudyLine(Studies.Properties.Resources.Pjo, 1.0, ThemeColor.Blue, PlotType.Line),
        new StudyLine(Studies.Properties.Resources.Avg, 1.0, ThemeColor.GreenMedium, PlotType.Line),
        new HorizontalLine(Studies.Properties.Resources.UpperLimit, 80.0, ThemeColor.Gray, DashStyles.Dash),
        new HorizontalLine(Studies.Properties.Resources.Zero, 50.0, ThemeColor.Gray, DashStyles.Dash),
        new HorizontalLine(Studies.Properties.Resources.LowerLimit, 20.0, ThemeColor.Gray, DashStyles.Dash)
      });
		}

    [Browsable(false)]
    public StudyLine AverageLine
    {
      get { return Lines[1]; }
    }

		/// <summary>Calculate study series values</summary>
		public override void Calculate(StudyCache cache)
		{
			ProjectionOscillatorParameters param = (ProjectionOscillatorParameters)Parameters;

			// Calculate top and bottom projection bands
			IList<double> topBand, bottomBand;
			ProjectionBands.Calculate(
				cache.HighSeries, cache.LowSeries,
				param.ProjectionPeriod, out topBand, out bottomBand);

			// Get price and projection arrays
			IList<double> closing = cache.CloseSeries;

			// ProjectionBands returns null bands when the high or low series is null. The
			// oscillator and the average are then both cleared.
			if (closing == null || topBand == null || bottomBand == null)
			{
				Line.DataArray = AverageLine.DataArray = null;
				return;
			}

			// Get desired number of study results
			int density = MathEx.Min(new int[] { closing.Count, topBand.Count, bottomBand.Count });
			List<double> po = new List<double>(density);

			// Calculate the Projection Oscillator
			for (int i = 0; i < density; i++)
			{
				double price = closing[i];          // Get closing price of current bar (i)
				double top = topBand[i];            // Get top of projection for current bar (i)
				double bottom = bottomBand[i];      // Get bottom of projection for current bar (i)
				double range;
				double result;

				if (!Double.IsNaN(price) &&
					!Double.IsNaN(top) &&
					!Double.IsNaN(bottom))
				{

					// Get range = Upper Projection - Lower Projection
					range = (top - bottom);
					// Equal bands would divide by zero, so that bar becomes NaN.
					if (range != 0.0)
					{
						// Calculate ProjectionOscillator
						result = (price - bottom) / range * 100.0;
					}
					else
						result = Double.NaN;
				}
				else
					result = Double.NaN;

				po.Add(result);
			}

			// Send study data to Line object
			Line.DataArray = po;

			// Send Average data to AverageLine objcect
			AverageLine.DataArray = 
        MovingAverage.CalculateMovingAverage(
          po, param.AverageType, 
          param.AveragePeriod, param.Delay, param.GapFill);
		}
	}
}
