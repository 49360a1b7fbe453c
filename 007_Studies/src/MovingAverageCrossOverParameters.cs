using System.Runtime.Serialization;
using SelreVel.ComponentModel;

namespace SelreVel.Studies
{
    /// <summary>
    /// MovingAverageCrossoverParameters doc
    /// </summary>
    [DataContract]
    [LocalizationResourceType(typeof(MovingAverageCrossOver))]
    public class MovingAverageCrossOverParameters : StudyParameters
    {
        /// <summary>
        /// The defaults are exponential averages of 10 and 25 periods. A shift left at 0 makes
        /// Calculate use the close series without shifting it.
        /// </summary>
        private double period1 = 10;
        private double period2 = 25;
        private MovingAverageType averageType1 = MovingAverageType.Exponential;
        private MovingAverageType averageType2 = MovingAverageType.Exponential;
        private int shift1;
        private int shift2;

        /// <summary>
        /// Gets or sets the period1.
        /// </summary>
        /// <value>The period1.</value>
        [DataMember]
        public double Period1
        {
            get { return period1; }
            set { period1 = value; }
        }

        /// <summary>
        /// Gets or sets the type of the average1.
        /// </summary>
        /// <value>The type of the average1.</value>
        [DataMember]
        public MovingAverageType AverageType1
        {
            get { return averageType1; }
            set { averageType1 = value; }
        }

        /// <summary>
        /// Gets or sets the shift1.
        /// </summary>
        /// <value>The shift1.</value>
        [DataMember]
        public int Shift1
        {
            get { return shift1; }
            set { shift1 = value; }
        }

        /// <summary>
        /// Gets or sets the period2.
        /// </summary>
        /// <value>The period2.</value>
        [DataMember]
        public double Period2
        {
            get { return period2; }
            set { period2 = value; }
        }

        /// <summary>
        /// Gets or sets the type of the average2.
        /// </summary>
        /// <value>The type of the average2.</value>
        [DataMember]
        public MovingAverageType AverageType2
        {
            get { return averageType2; }
            set { averageType2 = value; }
        }

        /// <summary>
        /// Gets or sets the shift2.
        /// </summary>
        /// <value>The shift2.</value>
        [DataMember]
        public int Shift2
        {
            get { return shift2; }
            set { shift2 = value; }
        }

        /// <summary>
        /// Gets the delay.
        /// </summary>
        /// <value>The delay.</value>
        public override int Delay
        {
            // The study reports whichever of the two averages needs the larger delay, so the
            // slower line decides the warm-up.
            get { return MathEx.Max(MovingAverage.CalculateDelay(averageType1, period1), MovingAverage.CalculateDelay(averageType2, period2)); }
        }

        /// <summary>
        /// Gets the parm value label.
        /// </summary>
        /// <returns>System.String.</returns>
        /// <value>The parm value label.</value>
        public override string GetParamValueLabel()
        {
            // With the defaults the label reads "10,25". The order is first line, then second
            // line, as in the line labels.
            return string.Format("{0},{1}", Period1.ToString(), Period2.ToString());
        }
    }
}
