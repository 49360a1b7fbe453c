/*
 * Plots the rate of change of volume. The constructor sets a 14-bar period, a two-decimal scale,
 * the rate-of-change line and a dashed zero line. Calculate passes the cache's volume series and
 * the period to PriceRateOfChange.Calculate, then sets display colors.
 */
using SelreVel.Windows.Media;
using SelreVel.Core.API.Price;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	[DataContract]
	public class VolumeRateOfChange : Study
	{
		public VolumeRateOfChange():base()
		{
			Parameters = new PeriodParameters(14);
			DefaultScale = AspenScale.AspenScaleDecimal2;

			Lines.AddRange(new StudyLine[]{
				new StudyLine(Studies.Properties.Resources.VolRoc, 1, ThemeColor.Accent4, PlotType.Line),
				new HorizontalLine(Studies.Properties.Resources.Zero, 0, ThemeColor.BaseMedium, DashStyles.Dash)});
			// Down colors
			Lines[0].UseDownColor = true;
			// These colors replace the Accent4 passed to the StudyLine constructor; DownColor is
			// the second color enabled by UseDownColor.
			Lines[0].Color = ThemeColor.Accent2;
			Lines[0].DownColor = ThemeColor.AlternateAccent4;
		}

		public override void Calculate(StudyCache cache)
		{
			Line.DataArray = PriceRateOfChange.Calculate(cache.VolumeSeries, ((PeriodParameters)Parameters).Period);
			Function.SetDisplayColor(Line, true, 0);
		}
	}
}
