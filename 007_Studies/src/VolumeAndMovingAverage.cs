/*
 * Shows volume as an up/down-colored histogram with a moving average of the shifted volume, plus a
 * hidden bar-count series. The bar count restarts at +1 or -1 whenever Function.Cross reports 1 or
 * -1 between volume and its average. On each later bar with valid volume it grows one step further
 * from zero. Before the first crossing it stays 0, and a bar with NaN volume repeats the previous
 * count.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.BarCaches;

namespace SelreVel.Studies
{
	[DataContract]
	public class VolumeAndMovingAverage : Study
	{
		public VolumeAndMovingAverage()
			: base()
		{
			this.Parameters = new VolumeAndMovingAverageParameters();

			this.Lines.AddRange(new StudyLine[]
			{
				new StudyLine(Studies.Properties.Resources.Vol, 1, Windows.Media.ThemeColor.ST_HistogramColor10, PlotType.Histogram),
				new StudyLine(Studies.Properties.Resources.Avg, 1, Windows.Media.ThemeColor.ST_SerieColor16, PlotType.Line),
				new StudyLine(Studies.Properties.Resources.BarsCount, 1, Windows.Media.ThemeColor.ST_SerieColor16, PlotType.NotDrawn),
			});

			// The histogram takes its down color from ST_HistogramColor14 when UseDownColor is on.
			this.Lines[0].UseDownColor = true;
			this.Lines[0].Color = Windows.Media.ThemeColor.ST_HistogramColor10;
			this.Lines[0].DownColor = Windows.Media.ThemeColor.ST_HistogramColor14;
		}

		/// <summary>
		/// 실제 보여지는 것은 Candle의 volume값이지만 설정화면에서 Candle volume 색상을 변경하려는 사용자가 없을 것이라고 가정하고 Volume line을 숨김처리한다.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public StudyLine VolumeLine
		{
			get { return this.Lines[0]; }
		}


		[System.ComponentModel.Browsable(false)]
		public StudyLine MAVLine
		{
			get { return this.Lines[1]; }
		}

		[System.ComponentModel.Browsable(false)]
		public StudyLine BCLine
		{
			get { return this.Lines[2]; }
		}

		public override void Calculate(StudyCache cache)
		{
			VolumeLine.DataArray = cache.VolumeSeries;

			VolumeAndMovingAverageParameters parameters = (VolumeAndMovingAverageParameters)this.Parameters;
			// Shift is copied onto the study before GetDataSeries, so the average is computed on
			// the shifted volume series.
			this.Shift = parameters.Shift;
			MAVLine.DataArray = MovingAverage.CalculateMovingAverage(this.GetDataSeries(cache, DataSeries.Volume, this.Shift),
				parameters.AverageType, parameters.Period, parameters.Delay, parameters.GapFill);

			// This is the unshifted cache volume, and it is the series compared with the average
			// below.
			IList<double> volume = VolumeLine.DataArray;

			// BarCount
			IList<double> array = Function.Cross(volume, MAVLine.DataArray);
			// With no crossing data, the bar count is cleared and SetDisplayColor is skipped.
			if (array == null)
			{
				BCLine.DataArray = null;
				return;
			}

			int count = array.Count;
			List<double> barCount = new List<double>(count);
			double tmp = 0;
			// volume[i] is read for every index of the Cross result, so volume must be at least as
			// long as that result.
			for (int i = 0; i < count; i++)
			{
				// Example: Cross values [NaN, 1, 0, 0, -1, 0] with valid volumes give counts [0,
				// 1, 2, 3, -1, -2].
				double value = array[i];
				if (value == 1)
				{
					tmp = 1;
				}
				else if (value == -1)
				{
					tmp = -1;
				}
				else if(!double.IsNaN(volume[i]))
				{
					if (tmp > 0)
					{
						tmp++;
					}
					else if (tmp < 0)
					{
						tmp--;
					}
				}

				barCount.Add(tmp);
			}

			BCLine.DataArray = barCount;

			Function.SetDisplayColor(VolumeLine, MAVLine);

			if (array != null)
			{
				array.Clear();
				array = null;
			}
		}
	}
}
