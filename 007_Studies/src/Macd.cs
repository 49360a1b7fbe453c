using System;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System.ComponentModel;
using System.Collections.Generic;

namespace SelreVel.Studies
{
    /// <summary>
    /// Moving Average Convergence/Divergence Oscillator.
    /// </summary>
    [DataContract]
    public class Macd : Study
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Macd()
        {
            // Calculate casts Parameters to MacdParameters, so any replacement object must be of
            // that type or the cast throws.
            Parameters = new MacdParameters();
            DefaultScale = AspenScale.AspenScaleDecimal4;
            Lines.AddRange
                (
                    new[]
                    {
                        new StudyLine(Resources.Macd, 1f, ThemeColor.Orange, PlotType.Line),
                        new StudyLine(Resources.Signal, 1f, ThemeColor.Yellow, PlotType.Line),
                        new HorizontalLine(Resources.Zero, 0, ThemeColor.LightGray, DashStyles.Dash)
                    }
                );

            // Down-color handling stays enabled, but down values are drawn in the same orange as
            // up values.
            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.Orange;
            Lines[0].DownColor = ThemeColor.Orange;
        }

        /// <summary>
        /// MACD line.
        /// </summary>
        [Browsable(false)]
        public StudyLine MacdLine
        {
            get
            {
                // Index 0 depends on the order lines are added in the constructor: MACD first,
                // signal second, zero line third.
                return Lines[0];
            }
        }

        /// <summary>
        /// Macd signal line.
        /// </summary>
        [Browsable(false)]
        public StudyLine SignalLine
        {
            get
            {
                return Lines[1];
            }
        }

        /// <summary>
        /// Perform calculations.
        /// </summary>
        /// <param name="cache">StudyCache</param>
        public override void Calculate(StudyCache cache)
        {
            MacdParameters parms = (MacdParameters)Parameters;
            IList<double> signal;

            // The signal series comes back through the out parameter and averages the MACD output,
            // so it is assigned only after this call fills it.
            Line.DataArray = Calculate(GetDataSeries(cache, parms.Price1), GetDataSeries(cache, parms.Price2), parms, out signal);

            // Display colors are applied after the data is assigned.
            Function.SetDisplayColor(Line, true);

            SignalLine.DataArray = signal;
        }

        /// <summary>
        /// Moving Average Convergence/Divergence.
        /// </summary>
        /// <param name="input1">Input1.</param>
        /// <param name="input2">Input2.</param>
        /// <param name="parms">MacdParameters</param>
        /// <param name="signal">Signal</param>
        public static IList<double> Calculate(IList<double> input1, IList<double> input2, MacdParameters parms, out IList<double> signal)
        {
            // MaxDelay is passed so the oscillator waits for the slower of the two averages before
            // producing values.
            IList<double> MacD = MovingAverageOscillator.Calculate
                (input1, input2, parms.AverageType1, parms.AverageType2, parms.Period1, parms.Period2, parms.MaxDelay,
                 parms.GapFill);

            // The signal averages the MACD series, not the price, so its delay adds to MaxDelay,
            // which matches Delay.
            signal = MovingAverage.CalculateMovingAverage(MacD, parms.SignalAverageType, parms.SignalPeriod, parms.GapFill);

            return MacD;
        }
    }

    /// <summary>
    /// Macd parameters
    /// </summary>
    [DataContract]
    public class MacdParameters : StudyParameters
    {
        /// <summary>
        /// Both inputs default to the close, so by default MACD is the difference of two averages
        /// of the same series.
        /// </summary>
        private DataSeries input1 = DataSeries.Close;
        private DataSeries input2 = DataSeries.Close;
        private MovingAverageType averageType1 = MovingAverageType.Exponential;
        private MovingAverageType averageType2 = MovingAverageType.Exponential;
        private MovingAverageType signalType = MovingAverageType.Exponential;
        private double period1 = 0.1;
        private double period2 = 0.2;
        private double signalPeriod = 0.3;

        /// <summary>
        /// Input to create MACD.
        /// </summary>
        [DataMember]
        public DataSeries Price1
        {
            get
            {
                return input1;
            }

            set
            {
                input1 = value;
            }
        }

        /// <summary>
        /// Input to create MACD.
        /// </summary>
        [DataMember]
        public DataSeries Price2
        {
            get
            {
                return input2;
            }

            set
            {
                input2 = value;
            }
        }

        /// <summary>
        /// average type to be used to calculate first line of the MACD
        /// </summary>
        [DataMember]
        public MovingAverageType AverageType1
        {
            get
            {
                return averageType1;
            }
            set
            {
                averageType1 = value;
            }
        }

        /// <summary>
        /// Price type to be used to calculate second line of the MACD
        /// </summary>
        [DataMember]
        public MovingAverageType AverageType2
        {
            get
            {
                return averageType2;
            }
            set
            {
                averageType2 = value;
            }
        }

        /// <summary>
        /// Period to be used to calculate first line of the MACD
        /// </summary>
        [DataMember]
        public double Period1
        {
            get
            {
                return period1;
            }
            set
            {
                period1 = value;
            }
        }

        /// <summary>
        /// Period to be used to calculate second line of the MACD
        /// </summary>
        [DataMember]
        public double Period2
        {
            get
            {
                return period2;
            }
            set
            {
                period2 = value;
            }
        }

        /// <summary>
        /// SignalAverageType to be used to calculate third line (signal line) of the MACD
        /// </summary>
        [DataMember]
        public MovingAverageType SignalAverageType
        {
            get
            {
                return signalType;
            }
            set
            {
                signalType = value;
            }
        }

        /// <summary>
        /// Period to be used to calculate third line of the MACD
        /// </summary>
        [DataMember]
        public double SignalPeriod
        {
            get
            {
                return signalPeriod;
            }
            set
            {
                signalPeriod = value;
            }
        }

        /// <summary>
        /// Get the number of prices needed to calculate a value
        /// </summary>
        public int MaxDelay
        {
            get
            {
                // This is the larger of the two average delays. For example, delays of 12 and 26
                // give 26.
                return Math.Max(MovingAverage.CalculateDelay(averageType1, period1), MovingAverage.CalculateDelay(averageType2, period2));
            }
        }

        /// <summary>
        /// Get the number of prices needed to calculate a value
        /// </summary>
        public override int Delay
        {
            get
            {
                // The signal cannot start until MACD has values, so the delays add. For example,
                // 26 + 9 = 35 prices.
                return MaxDelay + MovingAverage.CalculateDelay(signalType, signalPeriod);
            }
        }

        /// <summary>
        /// Gets the param value label.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string GetParamValueLabel()
        {
            // Each period is formatted with the current culture's number format, and the three are
            // joined by commas.
            return string.Format("{0},{1},{2}", Period1.ToString(), Period2.ToString(), SignalPeriod.ToString());
        }

    }
}
