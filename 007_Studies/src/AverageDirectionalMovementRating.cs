using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// ADXR
    /// </summary>
    [DataContract]
    public class AverageDirectionalMovementRating : Study
    {
        /// <summary>
        /// Average Directional Movement Rating Constructor 
        /// </summary>
        public AverageDirectionalMovementRating()
        {
            // Defaults to Modified averaging over 14 bars.
            Parameters = new DirectionalMovementParameters(MovingAverageType.Modified, 14);
            DefaultScale = AspenScale.AspenScaleDecimal2;
            Lines.Add(new StudyLine(Resources.Adxr, 1, ThemeColor.ThemeColorCurve, PlotType.Line));
        }

        /// <summary>
        /// Calculates the data for this Average Directional Movement Rating.
        /// </summary>
        /// <param name="cache">
        /// <para>Input data Cache.</para>
        /// <para>The StudyCache class contains all of the raw xxxSeries data required for 
         /// a study Calculation.</para>
        /// </param>
        /// <seealso cref="StudyCache"/>
        /// <seealso cref="Study.Calculate()"/>
        public override void Calculate(StudyCache cache)
        {
            // Older AdxrParameters convert the same way as in the ADX study; AdxPeriod,
            // AdxAverageType and AdxrPeriod are all dropped.
            if (Parameters is AdxrParameters)
            {
                //----------------------------------
                // For backward compatibility...
                //----------------------------------
                AdxrParameters adxParms = (AdxrParameters)Parameters;
                DirectionalMovementParameters parms = new DirectionalMovementParameters();
                parms.AverageType = adxParms.DXAverageType;
                parms.Period = adxParms.DXPeriod;
                parms.GapFill = adxParms.GapFill;
                Parameters = parms;
            }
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
            if (highs == null || lows == null || closes == null)
            {
                return null;
            }

            //------------------------------------
            // Initializations.
            //------------------------------------
            IList<double> adx = AverageDirectionalMovementIndex.Calculate(highs, lows, closes, parms);
            // Convert.ToInt32 rounds to nearest, ties to even, so 14.5 becomes 14. The same period
            // sets the ADXR lookback.
            int period = System.Convert.ToInt32(parms.Period);
            if (adx == null)
            {
                return null;
            }
            // Bars are counted from the inputs; adx is expected to hold at least this many values.
            int minCount = MathEx.Min(highs.Count, lows.Count, closes.Count);
            List<double> adxr = new List<double>(minCount);
            double adx1;
            double adx2 = double.NaN;
            int j;

            //------------------------------------
            // Calculate the ADXR results.
            //------------------------------------
            for (int i = 0; i < minCount; ++i)
            {
                adx1 = adx[i];
                adx2 = double.NaN;
                // The first period bars and bars with no ADX are NaN.
                if (double.IsNaN(adx1) || i < period)
                {
                    adxr.Add(double.NaN);
                    continue;
                }
                else // i >= period
                {
                    // Pairs this bar's ADX with the one period - 1 bars back; example: period 14,
                    // i 20 uses adx[7]. If that is NaN, earlier bars are tried down to index 0; if
                    // none is valid, adx2 stays NaN.
                    j = i - period + 1;
                    do
                    {
                        adx2 = adx[j];
                    }
                    while (--j >= 0 && double.IsNaN(adx2));
                    double value = (adx1 + adx2) / 2;
                    // A bar with no earlier valid ADX ends here as NaN.
                    if (double.IsNaN(value) || double.IsInfinity(value))
                    {
                        adxr.Add(double.NaN);
                    }
                    else
                    {
                        adxr.Add(value);
                    }
                }
            }

            return adxr;
        }
    }
    /// <summary>
    /// Represents the input parameters for ADXR 
    /// </summary>
    [DataContract]
    public class AdxrParameters : AdxParameters
    {
        private int adxrPeriod = 14;        /* ADXR period */
        /// <summary>
        /// ADXR Parameters Constructor 
        /// </summary>
        public AdxrParameters() {}

        /// <summary>
        /// ADXR Parameters Constructor 
        /// </summary>
        public AdxrParameters(MovingAverageType averageType, double dxPeriod, double adxPeriod, int adxrPeriod)
            : base(averageType, dxPeriod, adxPeriod)
        {
            this.adxrPeriod = adxrPeriod;
        }

        /// <summary>
        /// ADXR Period used for the difference calculations
        /// </summary>
        [DataMember]
        public virtual int AdxrPeriod
        {
            get { return this.adxrPeriod; }
            set
            {
                this.adxrPeriod = value;
            }
        }

        /// <summary>
        /// Delay
        /// </summary>
        public override int Delay
        {
            // The ADXR lookback adds to the ADX delay.
            get { return base.Delay + adxrPeriod; }
        }
    }
}
