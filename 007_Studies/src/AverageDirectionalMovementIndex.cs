using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// ADX
    /// </summary>
    [DataContract]
    public class AverageDirectionalMovementIndex : Study
    {
        /// <summary>
        /// Average Directional Movement Index Constructor 
        /// </summary>
        public AverageDirectionalMovementIndex()
        {
            Parameters = new DirectionalMovementParameters();
            DefaultScale = AspenScale.AspenScaleDecimal2;
            Lines.Add(new StudyLine(Resources.Adx, 1, ThemeColor.ThemeColorCurve, PlotType.Line));
        }

        /// <summary>
        /// Calculates the data for this Average Directional Movement Index.
        /// </summary>
        /// <param name="cache">
        /// <para>Input data Cache.</para>
        /// <para>The StudyCache class contains all of the raw xxxSeries data required 
        /// for a study Calculation.</para>
        /// </param>
        /// <seealso cref="StudyCache"/>
        /// <seealso cref="Study.Calculate()"/>
        public override void Calculate(StudyCache cache)
        {
            // Older saved studies hold AdxParameters. Only the DX period, DX average type and
            // GapFill carry over; AdxPeriod and AdxAverageType are dropped. Parameters is
            // replaced, so this runs once per instance.
            if (Parameters is AdxParameters)
            {
                //----------------------------------
                // For backward compatibility...
                //----------------------------------
                AdxParameters adxParms = (AdxParameters)Parameters;
                DirectionalMovementParameters  parms = new DirectionalMovementParameters();
                parms.AverageType = adxParms.DXAverageType;
                parms.Period = adxParms.DXPeriod;
                parms.GapFill = adxParms.GapFill;
                Parameters = parms;
            }
            // Any other parameter type makes this cast throw.
            Line.DataArray = Calculate(cache.HighSeries, cache.LowSeries, cache.CloseSeries, (DirectionalMovementParameters)Parameters);
        }

        /// <summary>
        /// Calculation
        /// </summary>
        /// <param name="highs"></param>
        /// <param name="lows"></param>
        /// <param name="closes"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        public static IList<double> Calculate(IList<double> highs, IList<double> lows, IList<double> closes, DirectionalMovementParameters parms)
        {
            //------------------------------------
            // Early Exit Test.
            //------------------------------------
            if (highs == null || lows == null || closes == null || parms == null)
            {
                // Null when any input or the parameters are missing.
                return null;
            }

            //------------------------------------
            // Get the DI values and initializations.
            //------------------------------------
            List<double> outputValues1;
            List<double> outputValues2;
            DirectionalMovementIndex.Calculate(highs, lows, closes, parms, out outputValues1, out outputValues2);
            // A null from the DI step is passed on as null.
            if (outputValues1 == null || outputValues2 == null)
            {
                return null;
            }
            // Only bars present in both directional series are used.
            int count = System.Math.Min(outputValues1.Count, outputValues2.Count);

            List<double> results = new List<double>(count);
            for (int i = 0; i < count; ++i)
            {
                double value;
                double up = outputValues1[i];
                double down = outputValues2[i];
                if (!(double.IsNaN(up) || double.IsNaN(down)))
                {
                    double val = up + down;
                    // Both series zero gives no direction; NaN avoids dividing by zero.
                    if (val == 0)
                    {
                        value = double.NaN;					// Plot: indicate value invalid.
                    }
                    else
                    {
                        // Either branch gives |up - down| / (up + down) * 100. Example: up 30,
                        // down 10 gives 20 / 40 * 100 = 50.
                        if (up > down)
                        {
                            value = ((up - down) / val) * 100;
                        }
                        else
                        {
                            value = ((down - up) / val) * 100;
                        }
                    }
                }
                else
                {
                    value = double.NaN;							// Plot: indicate value invalid.
                }
                results.Add(value);
            }

            // The DX series is smoothed with the same type and period used for the DI step, so one
            // Period drives both stages.
            return MovingAverage.CalculateMovingAverage(results, parms.AverageType, parms.Period, parms.GapFill);
        }
    }
    /// <summary>
    /// Represents the input parameters for AdxParameters 
    /// </summary>
    [DataContract]
    public class AdxParameters : StudyParameters
    {
        /// <summary>
        /// Defaults: both periods 14 with Modified averaging.
        /// </summary>
        private double adxPeriod = 14;      /* ADX period */
        private double dxPeriod = 14;       /* DX (DI) period */
        private MovingAverageType adxAverageType = MovingAverageType.Modified;		/* ADX moving average type */
        private MovingAverageType dxAverageType = MovingAverageType.Modified;		/* DI moving average type */
        /// <summary>
        /// Average Directional Movement Index Parameters Constructor
        /// </summary>
        public AdxParameters() {}

        /// <summary>
        /// AdxParameters Constructor
        /// </summary>
        public AdxParameters(MovingAverageType averageType, double dxPeriod, double adxPeriod)
        {
            // One average type is used for both stages.
            this.adxPeriod = adxPeriod;
            this.dxPeriod = dxPeriod;
            this.adxAverageType = averageType;
            this.dxAverageType = averageType;
        }

        /// <summary>
        /// DXPeriod used for the DI line period
        /// </summary>
        [DataMember]
        public double DXPeriod
        {
            get { return dxPeriod; }
            set
            {
                dxPeriod = value;
            }
        }
        /// <summary>
        /// DX Average Type
        /// </summary>
        [DataMember]
        public MovingAverageType DXAverageType
        {
            get { return dxAverageType; }
            set
            {
                dxAverageType = value;
            }
        }
        /// <summary>
        /// AdxPeriod used for the final moving average 
        /// </summary>
        [DataMember]
        public double AdxPeriod
        {
            get { return adxPeriod; }
            set
            {
                adxPeriod = value;
            }
        }
        /// <summary>
        /// Adx Average Type 
        /// </summary>
        [DataMember]
        public MovingAverageType AdxAverageType
        {
            get { return adxAverageType; }
            set
            {
                adxAverageType = value;
            }
        }

        /// <summary>
        /// Delay
        /// </summary>
        public override int Delay
        {
            // The bars consumed by the DI averaging and by the ADX averaging add up.
            get { return MovingAverage.CalculateDelay(dxAverageType, dxPeriod) + MovingAverage.CalculateDelay(adxAverageType, adxPeriod); }
        }

        /// <summary>
        /// Gets the string representation of the Period parameter to be used in the Study Report.
        /// </summary>
        /// <returns>A string that represents the Period parameter.</returns>
        public override string GetParamValueLabel()
        {
            return AdxPeriod.ToString();
        }
    }
}
