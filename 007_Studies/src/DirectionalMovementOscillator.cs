/*
 * Plots the difference between the positive and negative directional indicators, computed by
 * DirectionalMovementIndex.Calculate with this study's parameters, against a dashed zero line. A
 * bar is NaN when either indicator is NaN there; for +DI 30 and -DI 18 the value is 12. The main
 * line has a down color set, and Function.SetDisplayColor is applied to it once its data is in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	/// <summary>
	/// Represents a Directional Movement Oscillator.
	/// </summary>
	[DataContract]
	[TypeCategory("Oscillators")]
	public class DirectionalMovementOscillator : Study
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public DirectionalMovementOscillator()
		{
			Parameters = new DirectionalMovementParameters();

			DefaultScale = AspenScale.AspenScaleDecimal2;

			Lines.AddRange(new[]
			{
				new StudyLine(Resources.Dio, 1, ThemeColor.DarkRed, PlotType.Line),
				new HorizontalLine(Resources.Zero, 0, ThemeColor.DarkGray, DashStyles.Dash),
			});

			Lines[0].UseDownColor = true;
			Lines[0].Color = ThemeColor.DarkRed;
			Lines[0].DownColor = ThemeColor.DarkGreen;
		}



		/// <summary>
		/// Calculates <see cref="DirectionalMovementOscillator"/> value based on the Cache and Parameters.
		/// </summary>
		/// <param name="cache">Cache of data values used to calculate the study.</param>
		public override void Calculate(StudyCache cache)
		{
			List<double> pdm;
			List<double> ndm;

			DirectionalMovementIndex.Calculate(cache.HighSeries, cache.LowSeries, cache.CloseSeries,
					(DirectionalMovementParameters)Parameters, out pdm, out ndm);


			// Null indicators, which come from a null high, low or close series, leave the line
			// with no data.
			if (pdm == null || ndm == null)
			{
				Line.DataArray = null;
				return;
			}

			var count = Math.Min(pdm.Count, ndm.Count);

			List<double> di = new List<double>(count);

			for (int i = 0; i < count; i++)
			{
				var pVal = pdm[i];
				var nVal = ndm[i];

				if (!double.IsNaN(pVal) && !double.IsNaN(nVal))
					di.Add(pVal - nVal);
				else
					di.Add(double.NaN);
			}

			Line.DataArray = di;
			Function.SetDisplayColor(Line, true, 0);

			// The indicator lists are cleared only after the difference list di has been built
			// from them.
			if (pdm != null)
			{
				pdm.Clear();
				pdm = null;
			}
			if (ndm != null)
			{
				ndm.Clear();
				ndm = null;
			}
		}
	}
}
