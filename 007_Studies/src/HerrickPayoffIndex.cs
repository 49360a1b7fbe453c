/*
 * Turns midpoint price, volume and open interest into a payoff line. Each valid bar's payoff comes
 * from its price and open-interest change against the prior valid bar. That payoff is blended with
 * the previous payoff by MultiplyingFactor, then divided by 100000 to give the plotted value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Utilities;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
    public class HerrickPayoffIndex : Study
    {
		public HerrickPayoffIndex()
		{
			Parameters = new HerrickParameters();
			DefaultScale = AspenScale.AspenScaleDecimal2;
			Lines.AddRange(new StudyLine[]
			{
                new StudyLine(Resources.Hpi, 1, ThemeColor.ColorBrush16, PlotType.Line), 
                new HorizontalLine(Resources.Zero, 0, ThemeColor.ColorBrush11, Windows.Media.DashStyles.Dash)
			});
            Lines[0].UseDownColor = true;
		    Lines[0].Color = ThemeColor.ColorBrush9;
            Lines[0].DownColor = ThemeColor.ColorBrush13;
		}

        public override void Calculate(StudyCache cache)
        {
            IList<double> closeArray = cache.MidPointSeries;
            IList<double> volArray = cache.VolumeSeries;
            IList<double> openIntArray = cache.OpenInterestSeries;
            
            if (closeArray == null ||
                volArray == null ||
                openIntArray == null)
            {
                Line.DataArray = null;
                return;
        	}

			var parms = (HerrickParameters) Parameters;
    		double multFactor = parms.MultiplyingFactor;
			double onecCentValue = parms.OneCentValue;

			int n = MathEx.Min(closeArray.Count, volArray.Count, openIntArray.Count);
            var hpiArray = new List<double>(n);
			
			double nowHpi = 0.0;
			double priceClose = double.NaN;
			double openInterest = double.NaN;
			
			for (int i=0; i<n; i++)
			{
				double vol = volArray[i];
				double close = closeArray[i];
				double oi = openIntArray[i];

				double hpi;
				// A bar with any NaN input yields NaN and leaves the references unchanged, so the
				// next valid bar compares with the last valid one; the first valid bar only seeds
				// the references.
				if ((!double.IsNaN(vol)) && (!double.IsNaN(close))  && (!double.IsNaN(oi)))
				{
					if (!double.IsNaN(priceClose) && !double.IsNaN(openInterest))
					{
						double maxOi = Math.Max(oi, openInterest);
						// Zero open interest on both bars gives NaN, but the bar still becomes the
						// new reference.
						if (maxOi != 0)
						{
							double nowPayoff;
							if (close > priceClose)
							{
								// Example: close goes 10 to 11 with OneCentValue 100, volume 1000
								// and open interest 400 to 500, giving 1*100*1000*1.2 = 120000;
								// with a previous payoff of 0 and factor 10, the plot is 1200000 /
								// 100000 = 12.
								nowPayoff = (close - priceClose) * onecCentValue * vol * (1 + Math.Abs(oi - openInterest)/maxOi);
							}
							else
							{
								// A falling or unchanged close uses 1 minus the ratio, so an
								// unchanged close yields zero payoff.
								nowPayoff = (close - priceClose) * onecCentValue * vol * (1 - Math.Abs(oi - openInterest)/maxOi);						
							}
							double nowTi = (nowHpi + (nowPayoff - nowHpi) * multFactor);
 							hpi = nowTi / 100000.0;
							
							nowHpi = nowPayoff;
						}
						else
						{
							hpi = double.NaN;
						}
					}
					else
					{
						hpi = double.NaN;
					}

					openInterest = oi;
					priceClose = close;
				}
				else
				{
					hpi = double.NaN;
				}
				
				hpiArray.Add(hpi);
			}
			
			Line.DataArray = hpiArray;
			Function.SetDisplayColor(Line, true);
		}
    }
}
