/*
 * Computes a forecast oscillator and its moving average. The static Calculate compares each bar's
 * price with the forecast that TimeSeriesForecast made on the previous valid bar, as a percent of
 * the price. The instance Calculate feeds that result into MovingAverage for the second line.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    [DataContract]
    [TypeCategory("Oscillators")]
    public class ForecastOscillator : Study
    {
        public ForecastOscillator()
        {
            Parameters = new ForecastOscillatorParameters();
            DefaultScale = AspenScale.AspenScaleDecimal2;

            Lines.AddRange(new[] {
                new StudyLine(Studies.Properties.Resources.FO, 1, ThemeColors.Cyan4, PlotType.Line),
                new StudyLine(Studies.Properties.Resources.Avg, 1, ThemeColors.Orange4, PlotType.Line),
                new HorizontalLine(Studies.Properties.Resources.Zero, 0, ThemeColors.Gray1, DashStyles.Dash),
            });
        }

        public override void Calculate(StudyCache cache)
        {
            ForecastOscillatorParameters parameters = (ForecastOscillatorParameters)Parameters;
            IList<double> fo = Calculate(cache.GetDataSeries(this, parameters.Price), parameters.ForecastPeriod);
            Line.DataArray = fo;
            Lines[1].DataArray = MovingAverage.CalculateMovingAverage(fo, parameters.AverageType, parameters.AveragePeriod, parameters.GapFill);
        }

        public static IList<double> Calculate(IList<double> input, int period)
        {
            if (input == null)
                return null;

            List<double> result = new List<double>(input.Count);
            IList<double> fcst = TimeSeriesForecast.Calculate(input, period);
            double yestVal = Double.NaN;
            for (int i = 0; i < input.Count; i++)
            {
                double inVal = input[i];
                double fcstVal = fcst[i];
                double value;
                // Example: a price of 50 with a previous forecast of 49 gives 100 * 1 / 50 = 2.
                // The first valid bar has no earlier forecast, so it yields NaN.
                if (!Double.IsNaN(inVal) && !Double.IsNaN(fcstVal))
                {
                    // A zero price would divide by zero, so NaN is returned, but the forecast is
                    // still kept for the next bar.
                    if (inVal != 0)
                        value = 100 * ((inVal - yestVal) / inVal);
                    else
                        value = Double.NaN;

                    yestVal = fcstVal;
                }
                else
                {
                    // Bars with a missing price or forecast keep yestVal, so the next valid bar
                    // compares against the last valid forecast.
                    value = Double.NaN;
                }
                result.Add(value);
            }
            return result;
        }
    }
}
