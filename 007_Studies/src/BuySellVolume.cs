#if __UNIFIED__
using System.Runtime.Serialization;
#else
#endif
using SelreVel.Core.API.Config;
using SelreVel.Core.API.Util;
using SelreVel.Studies;
using SelreVel.Studies.Properties;
using SelreVel.TrendLines;
using SelreVel.Windows.Media;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;

namespace SelreVel.Studies
{
    [DataContract]
    public class BuySellVolume : Study
    {
        public BuySellVolume()
            : base()
        {
            Parameters = new BuySellVolumeParameters();
            DefaultScale = SelreVel.Core.API.Price.AspenScale.AspenScaleInteger;
            Lines.AddRange(new StudyLine[] {
				new StudyLine( Resources.Volume, 1d, ThemeColor.ChartVolume, PlotType.Stack),
				new StudyLine( Resources.BuyVolume, 1d, ThemeColor.ChartBuyVolume, PlotType.Stack, 0),
				new StudyLine( Resources.SellVolume, 1d, ThemeColor.ChartSellVolume, PlotType.Stack, 1),
				new StudyLine( Resources.ATOVolume, 1d, ThemeColor.ChartNPVolume, PlotType.Stack, 2)
			});
        }

        public override void Calculate(StudyCache cache)
        {
            IList<double> rvolume = cache.GetDataSeries(this, DataSeries.Volume);
            IList<double> buyVolume = cache.GetDataSeries(this, DataSeries.BuyVolume);
            IList<double> sellVolume = cache.GetDataSeries(this, DataSeries.SellVolume);
            IList<double> atoVolume = cache.GetDataSeries(this, DataSeries.ATOVolume);

            VolLine.DataArray = rvolume;
            BuyLine.DataArray = buyVolume;
            SellLine.DataArray = sellVolume;
            ATOLine.DataArray = atoVolume;
        }

        [Browsable(false)]
        public StudyLine VolLine
        {
            get { return Lines[0]; }
        }

        [Browsable(false)]
        public StudyLine BuyLine
        {
            get { return Lines[1]; }
        }

        [Browsable(false)]
        public StudyLine SellLine
        {
            get { return Lines[2]; }
        }

        [Browsable(false)]
        public StudyLine ATOLine
        {
            get { return Lines[3]; }
        }
    }

    [DataContract]
    public class BuySellVolumeParameters : StudyParameters
    {
        bool showPercentage;

        [DataMember]
        public bool ShowPercentage
        {
            get { return showPercentage; }
            set { showPercentage = value; }
        }

        public override string GetParamValueLabel()
        {
            return "";
        }
    }
}
