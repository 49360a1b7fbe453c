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
	/// Represents a DX
	/// </summary>
	[DataContract]
	public class DX : Study
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public DX()
		{
			Parameters = new DirectionalMovementParameters();

			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.Add(new StudyLine(Resources.Dmx, 1, ThemeColor.DarkRed, PlotType.Line));
		}

		/// <summary>
		/// Calculates the <see cref="DX"/> value, given a cache and parameters.
		/// </summary>
		/// <param name="cache">The <see cref="StudyCache"/> used to calculate. A <see cref="StudyCache"/> object can provide a reference to each <see cref="DataSeries"/> needed.
		/// </param>
		public override void Calculate(StudyCache cache)
		{
			// The cast below needs DirectionalMovementParameters, so ADX parameters are swapped
			// for an equivalent set built from the DX-specific fields. The swap is permanent, so
			// later calls skip this branch.
			if (Parameters is AdxParameters)
			{
				var p1 = (AdxParameters)Parameters;
				DirectionalMovementParameters pars = new DirectionalMovementParameters();
				pars.AverageType = p1.DXAverageType;
				pars.Period = p1.DXPeriod;
				pars.GapFill = p1.GapFill;

				Parameters = pars;
			}

			Line.DataArray = Calculate(cache.HighSeries, cache.LowSeries, cache.CloseSeries,
					(DirectionalMovementParameters)Parameters);
		}


		/// <summary>
		/// Calculates the DX values from the positive and negative Directional Movement Indices.
		/// </summary>
		public static IList<double> Calculate(IList<double> highs, IList<double> lows, IList<double> closes,
				DirectionalMovementParameters parms)
		{
			if (highs == null || lows == null || closes == null || parms == null)
			{
				return null;
			}


			List<double> pdi, ndi;

			DirectionalMovementIndex.Calculate(highs, lows, closes, parms,
					out pdi, out ndi);

			if (pdi == null || ndi == null)
			{
				return null;
			}

			// The result is as long as the shorter DI series.
			var count = Math.Min(pdi.Count, ndi.Count);

			List<double> dx = new List<double>(count);

			for (int i = 0; i < count; i++)
			{
				double val;
				double pVal = pdi[i], nVal = ndi[i];

				if (!double.IsNaN(pVal) && !double.IsNaN(nVal))
				{
					// DX = |+DI - -DI| / (+DI + -DI) * 100. For example, 30 and 10 give 20 / 40 *
					// 100 = 50. When both are 0, 0/0 yields NaN.
					val = Math.Abs(pVal - nVal) / (pVal + nVal) * 100;
				}
				else
				{
					val = double.NaN;
				}

				dx.Add(val);
			}

			return dx;
		}
	}
}
