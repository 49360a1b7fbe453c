/*
 * Produces the commodity selection index bar by bar as a directional-movement rating times an
 * average true range times a constant K. K is derived from the dollar Value, Margin and Commission
 * settings. Calculate first converts parameters of the older ADXR-based type into the
 * directional-movement type and stores the result, so later runs skip the conversion. Each
 * parameter class recomputes K in its constructor and whenever Value, Margin or Commission changes
 * through its setter. Calculate then reads KValue once per run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    [DataContract]
    public class CommoditySelectionIndex : Study
    {
        public CommoditySelectionIndex()
        {
            this.Parameters = new CommoditySelectionIndexDIParameters();

            this.DefaultScale = AspenScale.AspenScaleDecimal4;

            this.Lines.Add(new StudyLine(Studies.Properties.Resources.Csi, 1, (ThemeColor)12, PlotType.Line));
        }

        #region implementation       

        public override void Calculate(StudyCache cache)
        {
            CommoditySelectionIndexDIParameters config;
            // Legacy settings are copied field by field into a new parameters object. The Value,
            // Margin and Commission setters on that object recompute its K as they are assigned.
            if (this.Parameters is CommoditySelectionIndexParameters)
            {
                var legacyConfig = (CommoditySelectionIndexParameters)this.Parameters;
                config = new CommoditySelectionIndexDIParameters();           
                config.AverageType = legacyConfig.DXAverageType;
                config.Commission = legacyConfig.Commission;
                config.GapFill = legacyConfig.GapFill;
                config.Margin = legacyConfig.Margin;
                config.Period = legacyConfig.DXPeriod;
                config.Value = legacyConfig.Value;
                // Replacing Parameters means the conversion happens at most once per study
                // instance.
                this.Parameters = config;
            }
            else
            {
                config = (CommoditySelectionIndexDIParameters)this.Parameters;
            }

            // The rating receives the whole config. The true range is averaged over the same
            // Period, converted to int.
            var dmi = AverageDirectionalMovementRating.Calculate(cache.HighSeries, cache.LowSeries, cache.CloseSeries, config);
            var atr = AverageTrueRange.Calculate(cache.TrueRangeSeries, Convert.ToInt32(config.Period));
            // If either calculation yields null, the plotted line is cleared instead of being left
            // with stale data.
            if (dmi == null || atr == null)
            {
                this.Line.DataArray = null;
                return;
            }
            // Taking the shorter length keeps the index inside both lists.
            int count = Math.Min(dmi.Count, atr.Count);
            var csi = new List<double>(count);
            //compute csi.
            double k = config.KValue;
            for (int index = 0; index < count; index++)
            {
                double m = dmi[index];
                double n = atr[index];
                if (!double.IsNaN(m) && !double.IsNaN(n))
                {
                    // With default settings K is about 1.142857, so a rating of 30 and an ATR of 2
                    // give 30 * 2 * 1.142857 ≈ 68.57.
                    csi.Add(m * n * k);
                }
                else
                {
                    csi.Add(double.NaN);
                }
            }
            this.Line.DataArray = csi;
        }


        #endregion implementation
    }


    /// <summary>
    /// Older parameter type, based on ADXR parameters with a Modified average and three periods of
    /// 14. Calculate only reads it to migrate its values.
    /// </summary>
    [DataContract]
    public class CommoditySelectionIndexParameters : AdxrParameters
    {
        public CommoditySelectionIndexParameters()
            : base(MovingAverageType.Modified, 14, 14, 14)
        {
            CalcKValue();
        }

        [DataMember]
        public int AtrPeriod
        {
            get { return atrPeriod; }
            set { atrPeriod = value; }
        }

        /// <summary>
        /// Average expected dollars moved in a day.
        /// </summary>
        [DataMember]
        public double Value
        {
            get { return value; }
            set
            {
                // Assigning an equal value skips the K recompute.
                if (this.value != value)
                {
                    this.value = value;
                    CalcKValue();
                }
            }
        }

        /// <summary>
        /// Approximate dollars of margin required to hold one contract.
        /// </summary>
        [DataMember]
        public double Margin
        {
            get { return margin; }
            set
            {
                if (this.margin != value)
                {
                    // Negative margins are ignored and the previous value is kept. Zero is
                    // accepted, and Math.Sqrt(0) then puts a zero in the divisor of K.
                    if (value >= 0)
                    {
                        this.margin = value;
                        CalcKValue();
                    }
                }
            }
        }

        /// <summary>
        /// Average round-turn commission paid in dollars (combined brokerage/exchange fees).
        /// </summary>
        [DataMember]
        public double Commission
        {
            get { return commission; }
            set
            {
                if (this.commission != value)
                {
                    this.commission = value;
                    CalcKValue();
                }
            }
        }

        /// <summary>
        /// The reported delay covers whichever is longer, the base warm-up or the ATR period.
        /// </summary>
        public override int Delay
        {
            get { return Math.Max(base.Delay, atrPeriod); }
        }

        public double KValue
        {
            get { return kValue; }
        }

        private double kValue;
        private int atrPeriod = 14;
        private double value = 100;
        private double margin = 2500;
        private double commission = 25;
        private void CalcKValue()
        {
            // K = Value / sqrt(Margin) / (150 + Commission) * 100. With the defaults this is 100 /
            // 50 = 2, then 2 / 175 ≈ 0.011429, then times 100 ≈ 1.142857.
            kValue = this.value / Math.Sqrt(margin) * 1 / (150 + commission) * 100;
        }
    }

    /// <summary>
    /// Current parameter type used by Calculate. It has the same K settings as the legacy type, on
    /// top of directional-movement parameters with a Modified average and period 14.
    /// </summary>
    [DataContract]
    public class CommoditySelectionIndexDIParameters : DirectionalMovementParameters
    {
        public CommoditySelectionIndexDIParameters()
            : base(MovingAverageType.Modified, 14)
        {
            CalcKValue();
        }

        /// <summary>
        /// Average expected dollars moved in a day.
        /// </summary>
        [DataMember]
        public double Value
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    CalcKValue();
                }
            }
        }

        /// <summary>
        /// Approximate dollars of margin required to hold one contract.
        /// </summary>
        [DataMember]
        public double Margin
        {
            get { return margin; }
            set
            {
                if (this.margin != value)
                {
                    // As in the legacy type, negative margins are rejected and the old margin
                    // stays in effect.
                    if (value >= 0)
                    {
                        this.margin = value;
                        CalcKValue();
                    }
                }
            }
        }

        /// <summary>
        /// Average round-turn commission paid in dollars (combined brokerage/exchange fees).
        /// </summary>
        [DataMember]
        public double Commission
        {
            get { return commission; }
            set
            {
                if (this.commission != value)
                {
                    this.commission = value;
                    CalcKValue();
                }
            }
        }

        /// <summary>
        /// In this class atrPeriod has no setter, so it stays 14 and the delay is never below 14.
        /// </summary>
        public override int Delay
        {
            get { return Math.Max(base.Delay, atrPeriod); }
        }

        public double KValue
        {
            get { return kValue; }
        }

        private double kValue;
        private int atrPeriod = 14;
        private double value = 100;
        private double margin = 2500;
        private double commission = 25;
        private void CalcKValue()
        {
            // Same formula as the legacy type, so migrated settings yield the same K.
            kValue = this.value / Math.Sqrt(margin) * 1 / (150 + commission) * 100;
        }
    }
}
