/*
 * Computes Keltner channels from two moving averages. The first is a centre line over the chosen
 * price series with the chosen average type. The second smooths the true range with the Modified
 * average type, and that smoothed range sets the band width. The top band adds the smoothed range
 * times TopCoefficient to the centre, and the bottom band subtracts it times BottomCoefficient.
 * The same period, delay and gap-fill setting feed both averages.
 */
namespace SelreVel.Studies
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Properties;
    using Windows.Media;

    [DataContract]
    [Overlay(true)]
    public class KeltnerChannels : Study
    {
        public KeltnerChannels()
        {
            this.Parameters = new KeltnerParameters();
            // Avg is index 0 and serves as the base Line; Top and Bottom read indexes 1 and 2.
            this.Lines.AddRange(
                new StudyLine(Resources.Avg, 1, ThemeColor.Line7, PlotType.Line),
                new StudyLine(Resources.Top, 1, ThemeColor.Line9, PlotType.Line),
                new StudyLine(Resources.Btm, 1, ThemeColor.Line6, PlotType.Line));
        }

        public StudyLine Top { get { return this.Lines[1]; } }

        public StudyLine Bottom { get { return this.Lines[2]; } }

        public override void Calculate(StudyCache cache)
        {
            StudyLine line = this.Line, topLine = this.Top, bottomLine = this.Bottom;
            IList<double> outLine, outTopLine, outBottomLine;
            // All outputs are cleared first, so an early return leaves no stale bands.
            bottomLine.DataArray = outBottomLine = null;
            topLine.DataArray = outTopLine = null;
            line.DataArray = outLine = null;

            KeltnerParameters param = (KeltnerParameters)this.Parameters;
            double period = param.Period;
            int delay = param.Delay;
            bool gapFill = param.GapFill;

            IList<double> avgLine = MovingAverage.CalculateMovingAverage(cache.GetDataSeries(this, param.Price), param.AverageType, period, delay, gapFill);
            // The range is always smoothed with the Modified type, whatever AverageType is chosen;
            // Delay accounts for both.
            IList<double> trueRangeSeries = MovingAverage.CalculateMovingAverage(cache.TrueRangeSeries, MovingAverageType.Modified, period, delay, gapFill);

            if (avgLine == null || trueRangeSeries == null)
            {
                return;
            }

            // The two averages may differ in length, so only the overlapping indexes are used.
            int count = Math.Min(avgLine.Count, trueRangeSeries.Count);
            List<double> topLines = new List<double>(count);
            List<double> bottomLines = new List<double>(count);

            double topCoefficient = param.TopCoefficient;
            double bottomCoefficient = param.BottomCoefficient;

            for (int i = 0; i < count; ++i)
            {
                double avg = avgLine[i], trueRange = trueRangeSeries[i], topValue, bottomValue;

                // For example, avg 50, smoothed range 2 and coefficients 1.5 and 1 give a top of
                // 53 and a bottom of 48. If either input is NaN, both bands get NaN so indexes
                // stay aligned.
                if (!double.IsNaN(avg) && !double.IsNaN(trueRange))
                {
                    topValue = avg + (trueRange * topCoefficient);
                    bottomValue = avg - (trueRange * bottomCoefficient);
                }
                else
                {
                    topValue = bottomValue = double.NaN;
                }

                topLines.Add(topValue);
                bottomLines.Add(bottomValue);
            }

            line.DataArray = avgLine;
            this.Top.DataArray = topLines;
            this.Bottom.DataArray = bottomLines;
        }
    }

	[DataContract]
	public class KeltnerParameters : StudyParameters
	{
        /// <summary>
        /// By default the centre average reads the first study series.
        /// </summary>
        private DataSeries price = DataSeries.FirstStudy;

        [DataMember]
        public MovingAverageType AverageType
        {
            get { return this.averageType; }
            set { this.averageType = value; }
        }

        [DataMember]
        public double Period
        {
            get { return this.period; }
            set { this.period = value; }
        }

        [DataMember]
        public DataSeries Price
        {
            get { return this.price; }
            set { this.price = value; }
        }

        [DataMember]
        public double TopCoefficient
        {
            get { return this.topCoefficient; }
            set { this.topCoefficient = value; }
        }

        [DataMember]
        public double BottomCoefficient
        {
            get { return this.bottomCoefficient; }
            set { this.bottomCoefficient = value; }
        }

        public override int Delay
        {
            get
            {
                // Both averages share one delay argument, so the larger of their two delays is
                // reported.
                return Math.Max(
                    MovingAverage.CalculateDelay(this.averageType, this.period),
                    MovingAverage.CalculateDelay(MovingAverageType.Modified, this.period));
            }
        }
        public override string GetParamValueLabel()
        {
            return Period.ToString();
        }

        private MovingAverageType averageType;
        private double period = 10;
        private double topCoefficient = 1;
        private double bottomCoefficient = 1;
	}
}
