/*
 * Holds the settings LinearRegression reads: source series, method, window length, extent flags
 * and a confidence percentage. The confidence becomes a band multiplier on the first read of
 * Sigmas, through a piecewise rational formula for the inverse standard normal distribution built
 * from the constants below. That multiplier is cached until Confidence changes. Delay depends on
 * the method, and Period serves as the parameter label.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace SelreVel.Studies
{
    /// <summary>
    /// Input data for Linear Regression studies
    /// </summary>
    [DataContract]
    public class LinearRegressionParameters : StudyParameters
    {
        #region Member data
        private DataSeries price = DataSeries.FirstStudy;
        /// <summary>
        /// Kept at 0 or between 50 and 99.9 by the Confidence setter.
        /// </summary>
        private double confidence = 95.0;
        private LinearRegressionMethod method;
        /// <summary>
        /// A double with no range check. The rolling fit divides by it as given, while
        /// LinearRegression.Calculate truncates it when trimming the left side.
        /// </summary>
        private double period = 100;
        /// <summary>
        /// NaN marks the multiplier as not yet computed, and Sigmas fills it on demand.
        /// </summary>
        private double sigmas = double.NaN;
        private bool extendLeft = false;
        /// <summary>
        /// By default the line is trimmed on the left to the last Period bars and continues on the
        /// right into bars without data.
        /// </summary>
        private bool extendRight = true;
        private const double A1 = -39.69683028665376;
        private const double A2 = 220.9460984245205;
        private const double A3 = -275.9285104469687;
        private const double A4 = 138.357751867269;
        private const double A5 = -30.66479806614716;
        private const double A6 = 2.506628277459239;
        private const double B1 = -54.47609879822406;
        private const double B2 = 161.5858368580409;
        private const double B3 = -155.6989798598866;
        private const double B4 = 66.80131188771972;
        private const double B5 = -13.28068155288572;
        private const double C1 = -0.007784894002430293;
        private const double C2 = -0.3223964580411365;
        private const double C3 = -2.400758277161838;
        private const double C4 = -2.549732539343734;
        private const double C5 = 4.374664141464968;
        private const double C6 = 2.938163982698783;
        private const double D1 = 0.007784695709041462;
        private const double D2 = 0.3224671290700398;
        private const double D3 = 2.445134137142996;
        private const double D4 = 3.754408661907416;
        /// <summary>
        /// Probabilities below P_LOW or above P_HIGH use the tail formula; those between them use
        /// the central one.
        /// </summary>
        private const double P_LOW = 0.02425;
        private const double P_HIGH = 0.97575;
        #endregion

        #region Properties
        /// <summary>
        /// The percentage of the data points that would be expected to fall within the expected area
        /// </summary>
        [DataMember]
        public double Confidence
        {
            get
            {
                return this.confidence;
            }
            set
            {
                // Values below 50 become 0, which gives Sigmas 0 and so no bands. Values of 100 or
                // more are held at 99.9, keeping p below 1 in NormSinV. Clearing sigmas makes the
                // next Sigmas read recompute it.
                if (value < 50)
                    value = 0;
                if (value >= 100)
                    value = 99.9;
                this.confidence = value;
                this.sigmas = double.NaN;
            }
        }
        /// <summary>
        /// The regression method to use
        /// </summary>
        [DataMember]
        public LinearRegressionMethod Method
        {
            get
            {
                return this.method;
            }
            set
            {
                this.method = value;
            }
        }
        /// <summary>
        /// The lookback period to be used in the regression calculation
        /// </summary>
        [DataMember]
        public double Period
        {
            get
            {
                return this.period;
            }
            set
            {
                this.period = value;
            }
        }
        /// <summary>
        /// The data series over which to perform the regression calculation
        /// </summary>
        [DataMember]
        public DataSeries Price
        {
            get
            {
                return this.price;
            }
            set
            {
                this.price = value;
            }
        }
        /// <summary>
        /// Extend left data points
        /// </summary>
        [DataMember]
        public bool ExtendLeft
        {
            get
            {
                return this.extendLeft;
            }
            set
            {
                this.extendLeft = value;
            }
        }
        /// <summary>
        /// Extend right data points
        /// </summary>
        [DataMember]
        public bool ExtendRight
        {
            get
            {
                return this.extendRight;
            }
            set
            {
                this.extendRight = value;
            }
        }

        /// <summary>
        /// sigma
        /// </summary>
        public double Sigmas
        {
            get
            {
                // A cached 0 is not NaN, so a disabled band is not recomputed on every read.
                if (double.IsNaN(this.sigmas))
                {
                    CalcSigmas();
                }
                return this.sigmas;
            }
        }

        public override int Delay
        {
            get
            {
                // The rolling methods report twice the base delay, and Linear and Log report half
                // of it using integer division.
                if (this.method == LinearRegressionMethod.Continuous || this.method == LinearRegressionMethod.Quadratic)
                    return base.Delay * 2;
                else
                    return base.Delay / 2;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// calculate sigma
        /// </summary>
        private void CalcSigmas()
        {
            // Confidence 0 means bands are off, so no inverse is computed.
            if (this.confidence == 0)
            {
                sigmas = 0;
                return;
            }
            // Two-sided: the percentage is split evenly around the mean. The default 95 gives p =
            // 0.975, in the central region, and 99.9 gives 0.9995, in the upper tail.
            double p = 1 - (1 - confidence / 100) / 2; // calc using z-score
            this.sigmas = NormSinV(p);
        }
        /// <summary>
        /// Calculate the inverse of the standard normal CDF
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private static double NormSinV(double p)
        {
            // Returns 0 for p at or outside the open interval from 0 to 1, since no branch
            // matches.
            double q = 0.0, x = 0.0;

            if ((0.0 < p) && (p < P_LOW))
            {
                q = Math.Sqrt(-2.0 * Math.Log(p));
                x = (((((C1 * q + C2) * q + C3) * q + C4) * q + C5) * q + C6)
                       / ((((D1 * q + D2) * q + D3) * q + D4) * q + 1);
            }
            else if ((P_LOW <= p) && (p <= P_HIGH))
            {
                q = p - 0.5;
                double r = q * q;
                x = (((((A1 * r + A2) * r + A3) * r + A4) * r + A5) * r + A6) * q
                          / (((((B1 * r + B2) * r + B3) * r + B4) * r + B5) * r + 1);
            }
            else if ((P_HIGH < p) && (p < 1))
            {
                // The upper tail reuses the lower-tail coefficients on 1 − p with the sign
                // flipped, by the symmetry of the normal distribution.
                q = Math.Sqrt(-2.0 * Math.Log(1 - p));
                x = -(((((C1 * q + C2) * q + C3) * q + C4) * q + C5) * q + C6)
                           / ((((D1 * q + D2) * q + D3) * q + D4) * q + 1);
            }
            return x;

        }
        #endregion
        /// <summary>
        /// Label showing the parameter value
        /// </summary>
        /// <returns></returns>
        public override string GetParamValueLabel()
        {
            return this.Period.ToString();
        }
    }// Class
}// namespace
