/*
 * Turns the cache's time-and-sales ticks into five parallel, undrawn series: timestamp, trade
 * price rounded to the tick's scale digits, size, and two numeric bate fields. Each entry i of
 * every series describes tick i. The index constants map each property to its position in Lines,
 * so they and the constructor's AddRange order must stay in step. A null tick list leaves the
 * existing arrays untouched.
 */
using System.Runtime.Serialization;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Price;
using SelreVel.Core.API.TimeAndSales;
using SelreVel.Utilities;
using System.Collections.Generic;
using System;

namespace SelreVel.Studies
{
	[DataContract]
	[Primitive(true)]
	[System.ComponentModel.TypeConverter(typeof(SelreVel.ComponentModel.LocalizableTypeConverter))]
	public class TimeAndSales : Study
	{
		/// <summary>
		/// Positions into Lines; these must match the order of the StudyLine entries added in the
		/// constructor.
		/// </summary>
		private static int DATE = 0;
		private static int TRADE = 1;
		private static int VOL = 2;
		private static int BATE = 3;
		private static int EXBATE = 4;

		public TimeAndSales() : base()
		{
			this.Parameters = new TimeAndSalesParameters();

			this.Lines.AddRange(new StudyLine[]
				{
					new StudyLine(Studies.Properties.Resources.Date, 1, Windows.Media.ThemeColor.ST_SerieColor16, PlotType.NotDrawn),
					new StudyLine(Studies.Properties.Resources.Trade, 1, Windows.Media.ThemeColor.ST_SerieColor16, PlotType.NotDrawn),
					new StudyLine(Studies.Properties.Resources.Vol, 1, Windows.Media.ThemeColor.ST_SerieColor16, PlotType.NotDrawn),
					new StudyLine(Studies.Properties.Resources.Bate, 1, Windows.Media.ThemeColor.ST_SerieColor16, PlotType.NotDrawn),
					new StudyLine(Studies.Properties.Resources.ExBate, 1, Windows.Media.ThemeColor.ST_SerieColor16, PlotType.NotDrawn),
				});
		}

		[System.ComponentModel.Browsable(false)]
		[IgnoreDataMember]
		public StudyLine Date
		{
			get {return this.Lines[DATE];}
		}

		[System.ComponentModel.Browsable(false)]
		[IgnoreDataMember]
		public StudyLine Trade
		{
			get {return this.Lines[TRADE];}
		}


		[System.ComponentModel.Browsable(false)]
		[IgnoreDataMember]
		public StudyLine Vol
		{
			get {return this.Lines[VOL];}
		}

		[System.ComponentModel.Browsable(false)]
		[IgnoreDataMember]
		public StudyLine Bate
		{
			get {return this.Lines[BATE];}
		}

		[System.ComponentModel.Browsable(false)]
		[IgnoreDataMember]
		public StudyLine ExBate
		{
			get {return this.Lines[EXBATE];}
		}

		public override void Calculate(StudyCache cache)
		{
			IList<global::SelreVel.Core.API.TimeAndSales.ScaledTSTick> tns = cache.TnsSeries;

            // Returning here keeps whatever DataArrays the lines held from a previous run.
            if (tns == null) {
                // Nothing to do
                return;
            }

			IList<double> dateSeries = new List<double>();
			IList<double> tradeSeries = new List<double>();
			IList<double> volSeries = new List<double>();
			IList<double> bateSeries = new List<double>();
			IList<double> exBateSeries = new List<double>();            
			int count = tns.Count;
			for (int i = 0; i < count; i++)
			{
				dateSeries.Add(tns[i].Time.ToTimestamp());
				// Rounds to the price's own scale, so a raw double of 101.2349999 with 2 digits is
				// stored as 101.23.
				tradeSeries.Add(Math.Round(tns[i].Price.DoubleValue, tns[i].Price.Scale.NumDigits));
				volSeries.Add(tns[i].Size);
                // The bate code and its extension are stored as doubles so they fit the numeric
                // line arrays.
                bateSeries.Add((double)tns[i].Bate.MyBateCode);
                exBateSeries.Add((double)tns[i].Bate.MyBateExtension);
			}

			// All five arrays are assigned together after the loop so they stay the same length
			// and index-aligned.
			Date.DataArray = dateSeries;
			Trade.DataArray = tradeSeries;
			Vol.DataArray = volSeries;
            Bate.DataArray = bateSeries;
            ExBate.DataArray = exBateSeries;
		}
	}
}
