/*
 * Computes Cutler's RSI on the series chosen by the Price parameter and draws guide lines at 80
 * and 20. Each bar-to-bar change is split into an up move and a down move, and each is smoothed
 * with a simple moving average over Period. The ratio is mapped to 0–100 with 100 - 100 / (1 +
 * up/down). The file also holds DataSeriesConverter, an enum converter that offers a fixed list of
 * series choices to property editors. It maps DataSeries values to and from TSCDescriptor values
 * through a static table that the static constructor fills once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SelreVel.Core.API.Price;

using SelreVel.Utilities;
using SelreVel.Windows.Media;
using System.ComponentModel;

namespace SelreVel.Studies
{
    [DataContract]
    public class CutlersRsi : Study
    {
        public CutlersRsi()            
        {          
            this.Parameters = new CutlersRsiParameters();
            this.DefaultScale = AspenScale.AspenScaleDecimal2;

            this.Lines.AddRange(new StudyLine[]
				{
					new StudyLine(Studies.Properties.Resources.Crsi, 1, (ThemeColor)16, PlotType.Line)
					, new HorizontalLine(Studies.Properties.Resources.UpperLimit, 80, (ThemeColor)11, DashStyles.Dash)
                    , new HorizontalLine(Studies.Properties.Resources.LowerLimit, 20, (ThemeColor)11, DashStyles.Dash)
				});         
        }
       
        #region implementation       

        public override void Calculate(StudyCache cache)
        {
            CutlersRsiParameters config = (CutlersRsiParameters)this.Parameters;

            IList<double> field = cache.GetDataSeries(this, config.Price);
            // The line is cleared before the null checks, so every early return leaves nothing
            // plotted.
            this.Line.DataArray = null;
            if (field == null)
            {
                return;
            }
            var count = field.Count;
            var data = new List<double>(count);

            var increaseArray = new List<double>(count);
            var decreaseArray = new List<double>(count);

            // lastPrice holds the most recent non-NaN price. A NaN bar does not update it, so the
            // next valid price is compared with the last valid one.
            double lastPrice = double.NaN;

            for (var j = 0; j < count; j++)
            {
                var currentdata = field[j];
                double increaseData;
                double decreaseData;

                if (!double.IsNaN(currentdata))
                {
                    // The first valid price has nothing to compare against, so it produces NaN in
                    // both arrays.
                    if (!double.IsNaN(lastPrice))
                    {
                        // For example, 10 then 12 gives up 2 and down 0, 12 then 11 gives up 0 and
                        // down 1, and equal prices give 0 and 0.
                        if (currentdata > lastPrice)
                        {
                            increaseData = (currentdata - lastPrice);
                            decreaseData = 0;
                        }
                        else if (lastPrice > currentdata)
                        {
                            increaseData = 0;
                            decreaseData = (lastPrice - currentdata);
                        }
                        else
                        {
                            increaseData = 0;
                            decreaseData = 0;
                        }
                    }
                    else
                    {
                        increaseData = double.NaN;
                        decreaseData = double.NaN;
                    }

                    lastPrice = currentdata;
                }
                else
                {
                    increaseData = double.NaN;
                    decreaseData = double.NaN;
                }

                increaseArray.Add(increaseData);
                decreaseArray.Add(decreaseData);
            }

            // Both move series are averaged with the same period and GapFill flag, so their
            // entries stay aligned by bar.
            var averageUp = MovingAverage.CalculateMovingAverage(increaseArray, MovingAverageType.Simple, config.Period, config.GapFill);
            var averageDown = MovingAverage.CalculateMovingAverage(decreaseArray, MovingAverageType.Simple, config.Period, config.GapFill);
            if (averageUp == null || averageDown == null)
            {
                return;
            }
            // The shorter average bounds the loop, so neither list is indexed past its end.
            count = Math.Min(averageUp.Count, averageDown.Count);
            for (var index = 0; index < count; index++)
            {
                double dataValue;
                if (!double.IsNaN(averageUp[index]) && !double.IsNaN(averageDown[index]))
                {
                    // Average up 1.5 and average down 0.5 give rs 3 and a value of 100 - 25 = 75.
                    // A zero down average with a positive up average makes rs infinite and the
                    // value 100. If both averages are zero, 0/0 gives NaN.
                    var rs = averageUp[index] / averageDown[index];
                    dataValue = (100 - (100 / (1 + rs)));
                }
                else
                {
                    dataValue = double.NaN;
                }
                data.Add(dataValue);
            }

            this.Line.DataArray = data;
        }

        #endregion implementation
    }
      
    [DataContract]
    public class CutlersRsiParameters : StudyParameters
    {
        [DataMember]
        public int Period
        {
            get { return period; }
            // Zero or negative periods are ignored and the previous period is kept.
            set
            {
                if (value > 0)
                {
                    period = value;
                }
            }
        }
        [DataMember]
        public DataSeries Price
        {
            get { return price; }
            set { price = value; }
        }

        private int period = 14;
        private DataSeries price = DataSeries.FirstStudy;      
        /// <summary>
        /// The warm-up equals the averaging period.
        /// </summary>
        public override int Delay
        {
            get { return period; }
        }



        public override string ToString()
        {
            return period.ToString();
        }

        public override string GetParamValueLabel()
        {
            return this.Period.ToString();
        }
    }
    /// <summary>
    /// Enum converter for DataSeries that supplies a fixed dropdown list and translates between
    /// DataSeries and TSCDescriptor.
    /// </summary>
    public class DataSeriesConverter : EnumConverter
    {
        public DataSeriesConverter(Type type) : base(type) { }

        /// <summary>
        /// The offered list and the descriptor table differ. MidPoint, Average and FirstStudy are
        /// offered but have no descriptor, while Volume, OpenInterest and the tick series have
        /// descriptors but are not offered.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(values);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Does a linear search of the nine-entry table. A descriptor with no match falls back to
        /// Close.
        /// </summary>
        public static DataSeries ToDataSeries(SelreVel.Core.API.TSC.TSCDescriptor value)
        {
            foreach (KeyValuePair<DataSeries, SelreVel.Core.API.TSC.TSCDescriptor> dataSeries in DataSeriesConverter.dictionary)
            {
                if (dataSeries.Value.Equals(value))
                {
                    return dataSeries.Key;
                }
            }
            return DataSeries.Close;
        }

        /// <summary>
        /// Series missing from the table, such as MidPoint, Average or FirstStudy, map to LAST,
        /// which is the same descriptor as Close.
        /// </summary>
        public static SelreVel.Core.API.TSC.TSCDescriptor ToTscDescriptor(DataSeries value)
        {
            if (DataSeriesConverter.dictionary.ContainsKey(value))
            {
                return DataSeriesConverter.dictionary[value];
            }
            return SelreVel.Core.API.TSC.TSCDescriptor.LAST;
        }
        private static Dictionary<DataSeries, SelreVel.Core.API.TSC.TSCDescriptor> dictionary;
        private static List<DataSeries> values;

        /// <summary>
        /// Runs once, before the converter's static members are first used, so both tables are
        /// ready for every lookup.
        /// </summary>
        static DataSeriesConverter()
        {
            DataSeriesConverter.dictionary = new Dictionary<DataSeries, SelreVel.Core.API.TSC.TSCDescriptor>(9);
            DataSeriesConverter.dictionary.Add(DataSeries.Close, SelreVel.Core.API.TSC.TSCDescriptor.LAST);
            DataSeriesConverter.dictionary.Add(DataSeries.Open, SelreVel.Core.API.TSC.TSCDescriptor.OPEN);
            DataSeriesConverter.dictionary.Add(DataSeries.High, SelreVel.Core.API.TSC.TSCDescriptor.HIGH);
            DataSeriesConverter.dictionary.Add(DataSeries.Low, SelreVel.Core.API.TSC.TSCDescriptor.LOW);
            DataSeriesConverter.dictionary.Add(DataSeries.Volume, SelreVel.Core.API.TSC.TSCDescriptor.VOLUME);
            DataSeriesConverter.dictionary.Add(DataSeries.OpenInterest, SelreVel.Core.API.TSC.TSCDescriptor.OPEN_INT);
            DataSeriesConverter.dictionary.Add(DataSeries.PointAndFigureDirection, SelreVel.Core.API.TSC.TSCDescriptor.PF_DIRECTION);
            DataSeriesConverter.dictionary.Add(DataSeries.DotTick, SelreVel.Core.API.TSC.TSCDescriptor.DOT_TICK);
            DataSeriesConverter.dictionary.Add(DataSeries.AverageTick, SelreVel.Core.API.TSC.TSCDescriptor.AVG_TICK);
            DataSeriesConverter.values = new List<DataSeries>(new DataSeries[] 
			{
				DataSeries.Open, 
				DataSeries.High, 
				DataSeries.Low, 
				DataSeries.Close, 
				DataSeries.MidPoint, 
				DataSeries.Average, 
				DataSeries.FirstStudy,
			});
        }
    }
}
