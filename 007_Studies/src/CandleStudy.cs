/*
 * Exposes the open, high, low and close series as four candlestick lines. Named accessors and
 * rendering switches read and write those lines. Calculate assigns the cache's four price series
 * to the matching lines, and Line resolves to the close line.
 */
namespace SelreVel.Studies
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using SelreVel.Core.API.Price;
	using SelreVel.Studies;
	using SelreVel.Windows.Media;

	[DataContract]
	[Primitive(true)]
	public class CandleStudy : Study
	{
		/// <summary>
		/// These index into Lines and must match the order in which the constructor adds Open,
		/// High, Low and Close.
		/// </summary>
		private static int OPEN = 0;

		private static int HIGH = 1;

		private static int LOW = 2;

		private static int CLOSE = 3;

		public CandleStudy()
		{
			Lines.AddRange(new StudyLine[]{new StudyLine(SelreVel.Studies.Properties.Resources.Open, 1, ThemeColor.Line3, PlotType.Candlesticks), new StudyLine(SelreVel.Studies.Properties.Resources.High, 1, ThemeColor.Line1, PlotType.Candlesticks), new StudyLine(SelreVel.Studies.Properties.Resources.Low, 1, ThemeColor.Line1, PlotType.Candlesticks), new StudyLine(SelreVel.Studies.Properties.Resources.Close, 1, ThemeColor.Line6, PlotType.Candlesticks)});
			Close.CurrentLabel = SelreVel.Studies.Properties.Resources.Last;
		}

		public override int BarPitch
		{
			get
			{
				return 7;
			}
		}

		public override StudyLine Line
		{
			get
			{
				return Close;
			}
		}

		public StudyLine High
		{
			get
			{
				return Lines[HIGH];
			}
		}

		public StudyLine Low
		{
			get
			{
				return Lines[LOW];
			}
		}

		public StudyLine Open
		{
			get
			{
				return Lines[OPEN];
			}
		}

		public StudyLine Close
		{
			get
			{
				return Lines[CLOSE];
			}
		}

		/// <summary>
		/// Body drawing lives on the open and close lines, and shadow drawing on high and low. Each
		/// getter reports true if either line of its pair plots as candlesticks, and each setter
		/// switches both lines to candlesticks or to plain lines.
		/// </summary>
		[IgnoreDataMember]
		public bool DrawBody
		{
			get
			{
				return Open.IsCandlesticks || Close.IsCandlesticks;
			}
			set
			{
				Open.PlotType = Close.PlotType = (value ? PlotType.Candlesticks : PlotType.Line);
			}
		}

		[IgnoreDataMember]
		public bool DrawShadow
		{
			get
			{
				return High.IsCandlesticks || Low.IsCandlesticks;
			}
			set
			{
				High.PlotType = Low.PlotType = (value ? PlotType.Candlesticks : PlotType.Line);
			}
		}

		[IgnoreDataMember]
		public ThemeColor ShadowColor
		{
			// Reads only High, so it matches Low only when both were set through this property.
			get
			{
				return High.Color;
			}
			set
			{
				High.Color = value;
				Low.Color = value;
			}
		}

		/// <summary>
		/// The up colour is held on the open line and the down colour on the close line.
		/// </summary>
		[IgnoreDataMember]
		public ThemeColor UpColor
		{
			get
			{
				return Open.Color;
			}
			set
			{
				Open.Color = value;
			}
		}

		[IgnoreDataMember]
		public ThemeColor DownColor
		{
			get
			{
				return Close.Color;
			}
			set
			{
				Close.Color = value;
			}
		}

		public override void Calculate(StudyCache cache)
		{
			High.DataArray = cache.HighSeries;
			Low.DataArray = cache.LowSeries;
			Open.DataArray = cache.OpenSeries;
			Close.DataArray = cache.CloseSeries;
		}
	}
}
