/*
 * Computes a commodity channel index over the cached average-price series, then smooths it with a
 * simple moving average onto the study's single plotted line. The parameters class supplies both
 * periods and reports a delay equal to their sum, so the defaults of 20 and 10 give a delay of 30
 * bars.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    [DataContract]
    public class CommodityChannelIndexAverage : Study
    {
        public CommodityChannelIndexAverage()
        {
            this.Parameters = new CciAvgParameters();
            this.Lines.Add(new StudyLine(Studies.Properties.Resources.CciAvg, 1, (ThemeColor)12, PlotType.Line));
        }

        #region implementation

        public override void Calculate(StudyCache cache)
        {
            CciAvgParameters config = (CciAvgParameters)this.Parameters;
            // CciPeriod is passed for both period arguments, so the two always take the same
            // value.
            IList<double> cci = CommodityChannelIndex.Calculate(cache.AverageSeries, config.CciPeriod, config.CciPeriod);

            // The delay argument is the combined Delay (CciPeriod + AveragePeriod), not
            // AveragePeriod alone.
            this.Line.DataArray = MovingAverage.CalculateMovingAverage(cci, MovingAverageType.Simple, config.AveragePeriod, config.Delay, false);
        }

        #endregion implementation
    }

    [DataContract]
    public class CciAvgParameters : StudyParameters
    {
        [DataMember]
        public int CciPeriod
        {
            get { return this.cciPeriod; }
            set { this.cciPeriod = value; }
        }
        [DataMember]
        public int AveragePeriod
        {
            get { return this.averagePeriod; }
            set { this.averagePeriod = value; }
        }

        private int averagePeriod = 10;
        private int cciPeriod = 20;
        public override int Delay
        {
            get { return this.cciPeriod + this.averagePeriod; }
        }
        public override string GetParamValueLabel()
        {
            return string.Format("{0},{1}", this.CciPeriod.ToString(), this.AveragePeriod.ToString());
        }
    }
}
