/*
 * Computes the Chaikin oscillator by building the accumulation/distribution series from high, low,
 * open, close and volume. That series is passed as both inputs to the moving-average oscillator,
 * which compares two averages of it using the parameters' types, periods, delay and gap-fill
 * setting. The result is drawn as a line coloured by sign, above a dashed zero line.
 */
namespace SelreVel.Studies
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using SelreVel.Core.API.Price;
	using SelreVel.Studies;
	using SelreVel.Windows.Media;

	[DataContract]
	public class ChaikinOscillator : Study
	{
		public ChaikinOscillator()
		{
			Parameters = new ChaikinOscillatorParameters();
			DefaultScale = AspenScale.AspenScaleInteger;
			Lines.AddRange(new StudyLine[]{new StudyLine(SelreVel.Studies.Properties.Resources.CO, 1, ThemeColor.Line1, PlotType.Line), new HorizontalLine(SelreVel.Studies.Properties.Resources.Zero, 0, ThemeColor.Line8, DashStyles.Dash)});
			Lines[0].UseDownColor = true;
			Lines[0].Color = ThemeColor.Line2;
			Lines[0].DownColor = ThemeColor.Line6;
		}

		public override void Calculate(StudyCache cache)
		{
			ChaikinOscillatorParameters parms = (ChaikinOscillatorParameters)Parameters;
			IList<double> adSeries = AccumulationDistribution.Calculate(cache.HighSeries, cache.LowSeries, cache.OpenSeries, cache.CloseSeries, cache.VolumeSeries);
			Line.DataArray = MovingAverageOscillator.Calculate(adSeries, adSeries, parms.AverageType1, parms.AverageType2, parms.Period1, parms.Period2, parms.Delay,
                parms.GapFill);
			Function.SetDisplayColor(Line, true);
		}
	}
}
