using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	/// <summary>
	/// Represents DonchianChannels
	/// </summary>
	[DataContract]
	[Overlay(true)]
	public class DonchianChannels : Study
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public DonchianChannels()
		{
			// The default channel spans 20 bars.
			Parameters = new PeriodParameters(20);

			// TopLine and BottomLine depend on this order.
			Lines.AddRange(new[]
			{
				new StudyLine(Resources.Top, 1, ThemeColor.DarkOrange, PlotType.Line),
				new StudyLine(Resources.Btm, 1, ThemeColor.DarkBlue, PlotType.Line)
			});
		}

		/// <summary>
		/// Gets the top StudyLine object
		/// </summary>
		public StudyLine TopLine
		{
			get { return Lines[0]; }
		}

		/// <summary>
		/// Gets the bottom StudyLine object
		/// </summary>
		public StudyLine BottomLine
		{
			get { return Lines[1]; }
		}

		/// <summary>
		/// Calculates the Donchian Bands based on the argument <see cref="StudyCache"/>
		/// </summary>
		public override void Calculate(StudyCache cache)
		{
			var parms = (PeriodParameters)Parameters;

			var highs = cache.HighSeries;
			var lows = cache.LowSeries;

			// Both lines are cleared if either series is missing, so a single band is never shown.
			if (highs == null || lows == null)
			{
				TopLine.DataArray = BottomLine.DataArray = null;
				return;
			}

			// The top line comes from highs and the bottom line from lows, both over parms.Period
			// bars.
			TopLine.DataArray = Function.RMax(highs, parms.Period);
			BottomLine.DataArray = Function.RMin(lows, parms.Period);
		}
	}
}
