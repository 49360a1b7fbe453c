/*
 * Computes a volume-weighted moving average as the moving average of volume * price divided by the
 * moving average of volume. Both averages use the same type, period, delay and gap-fill settings,
 * and both inputs are read with the study's Shift applied. The result is written to the single
 * overlay line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelreVel.Core.API.BarCaches;

namespace SelreVel.Studies
{
	[DataContract]
	[Overlay(true)]
	public class VolumeWeightedMovingAverage : Study
	{
		public VolumeWeightedMovingAverage() : base()
		{
			this.Parameters = new VolumeWeightedMovingAverageParameters();
			
			this.Lines.Add(new StudyLine(Studies.Properties.Resources.Avg, 1, Windows.Media.ThemeColor.ST_SerieColor10, PlotType.Line));
		}


		[System.ComponentModel.Browsable(false)]
		public StudyLine VWMALine
		{
			get { return this.Lines[0]; }
		}

		public override void Calculate(StudyCache cache)
		{
            VolumeWeightedMovingAverageParameters parameters = (VolumeWeightedMovingAverageParameters)this.Parameters;
            // Shift must be set before both GetDataSeries calls so volume and price are shifted
            // the same way.
            this.Shift = parameters.Shift;
            IList<double> volume = this.GetDataSeries(cache, DataSeries.Volume, this.Shift);
            IList<double> priceList = this.GetDataSeries(cache, parameters.Price, this.Shift);
			
			IList<double> mavWeighted = MovingAverage.CalculateMovingAverage(CalaulateWeightedVolumeAndPrice(volume, priceList),
				parameters.AverageType, parameters.Period, parameters.Delay, parameters.GapFill);

			IList<double> mavVolume = MovingAverage.CalculateMovingAverage(volume,
			   	parameters.AverageType, parameters.Period, parameters.Delay, parameters.GapFill);

			VWMALine.DataArray = CalculateVWMALine(mavWeighted, mavVolume);
		}

		/// <summary>
		/// Multiplies volume by price bar by bar, trimming to the shorter series. A NaN in either
		/// input gives NaN, and a null input gives null.
		/// </summary>
		private IList<double> CalaulateWeightedVolumeAndPrice(IList<double> volumeSeries, IList<double> priceSeries)
		{
			if (volumeSeries == null || priceSeries == null)
			{
				return null;
			}

			var size = Math.Min(volumeSeries.Count, priceSeries.Count);

			var array = new List<double>(size);
            double value, volume, price;
			for (var i = 0; i < size; i++)
			{
				volume = volumeSeries[i];
				price = priceSeries[i];
				if (!double.IsNaN(volume) && !double.IsNaN(price))
				{
					value = volume * price;
				}
				else
				{
					value = double.NaN;
				}

				array.Add(value);
			}

			return array;
		}

		/// <summary>
		/// Divides the two averages index by index. A NaN or zero volume average gives NaN.
		/// Example: a weighted average of 1005 over a volume average of 10 gives 100.5.
		/// </summary>
		private IList<double> CalculateVWMALine(IList<double> mavWeighted, IList<double> mavVolume)
		{
			if (mavWeighted == null || mavVolume == null)
			{
				return null;
			}

			// Length follows mavWeighted, so mavVolume must have at least as many entries.
			var size = mavWeighted.Count;

			IList<double> array = new List<double>(size);
            double value, weight, volumeAvg;
			for (var i = 0; i < size; i++)
			{
				weight = mavWeighted[i];
				volumeAvg = mavVolume[i];
				if (!double.IsNaN(weight) && !double.IsNaN(volumeAvg) && volumeAvg != 0)
				{
					value = weight / volumeAvg;
				}
				else
				{
					value = double.NaN;
				}
				array.Add(value);
			}

			return array;
		}
	}
}
