using System;
using System.Collections.Generic;
using System.Linq;
using SelreVel.Charts.Models;
using SelreVel.Core.API.TSC;
using SelreVel.Windows.Media;
using System.Collections;
using SelreVel.Core.API.Price;
using System.Windows.Media;
using SelreVel.Studies;
using SelreVel.Utilities;
using SelreVel.Core.API.Util;
using SelreVel.Core.API.Instruments;

namespace SelreVel.Charts.DataModels {
	#region ChartData (type: 0-n/a/create 16-i/a/update 32-all/del/update)
    /*
	* Contains chart data for all layers of a chart
	* - Type (-1:Remove, 0:Create; 16:Update)
	* - LayerIndex specified layer index (Primary=0, Comparison > 0)
	*/
	public class ChartData : IDisposable {
		/// <summary>
		/// Layers starts as an empty list, but Dispose sets it to null, so code that reads a
		/// disposed instance must check for null.
		/// </summary>
		public ChartData() {
			Layers = new List<ChartLayerData>();
		}
		public string ID { get; set; }
		public int Type { get; set; }
		public IList<ChartLayerData> Layers { get; set; }
		public int PrimaryLayerIndex { get; set; }

		/// <summary>
		/// Dispose only drops the reference. The list itself is not cleared, so anyone else holding
		/// it keeps its contents.
		/// </summary>
		public void Dispose() {
			if (Layers != null) {
				Layers = null;
			}
		}
	}

	/*
	* Contains chart data for a single layer
	* index refers to an existing layer
	* - LayerType (-1:Remove, 0:Create; 16:Update)
	* - StudyData.Type (32:update, 0:remove)
	*/
	public class ChartLayerUpdate : IDisposable {
		public string ID { get; set; }
		public int Type { get; set; }
		public ChartLayerData Layer { get; set; }

		public void Dispose() {
			if (Layer != null) {
				Layer = null;
			}
		}
	}

	/*
	* Contains chart data for a single layer
	* - Panels
	* - Symbols
	*/
	public class ChartLayerData : IDisposable {
		/// <summary>
		/// Panels and Times start empty, but Symbols starts null and must be checked before use.
		/// </summary>
		public ChartLayerData() {
			Panels = new List<ChartPanelData>();
			Times = new List<double>();
			Symbols = null;
		}
		public string ID { get; set; }
		public BarWidth BarWidth { get; set; }
		public BarWindow BarWindow { get; set; }
		public DataRules DataRules { get; set; }
		public int ChgBar { get; set; }
		public int CurBar { get; set; }
		public int RefBar { get; set; }
		public IList<double> Times { get; set; }
		public IList<ChartPanelData> Panels { get; set; }
		public int LabelIndex { get; set; }
		public string[] Symbols { get; set; }

		public void Dispose() {
			if (Panels != null) {
				Panels = null;
			}
			if (Times != null) {
				Times = null;
			}
			if (Symbols != null) {
				Symbols = null;
			}
		}
	}

	/*
	* Contains chart data for a full update to a layer. Cache the non-time related chart attributes.
	*/
	public class ChartLayerFullUpdate : ChartLayerData {
		/*
		* Contains time axis data used for a full update of a ChartLayer
		*/
		// axis alignment towards the ref bar if there is enough space
		public AlignmentX Alignment { get; set; }
		// true if axis span is a full trading day
		public bool AutoScale { get; set; }
		// take over the moveable span from this bar index
		public int BarIndex { get; set; }
		// width in pixels of a bar
		public int BarPitch { get; set; }
		// time at the reference bar
		public double RefTime { get; set; }
	}

	/// <summary>
	/// Holds the same five members as the time-axis fields of ChartLayerFullUpdate, but the two
	/// types are unrelated, so a member added to one is not present on the other.
	/// </summary>
	public class TimeScaleData {
		/*
		* Contains time axis data used for an update of a ChartLayer
		*/
		// axis alignment towards the ref bar if there is enough space
		public AlignmentX Alignment { get; set; }
		// true if axis span is a full trading day
		public bool AutoScale { get; set; }
		// take over the moveable span from this bar index
		public int BarIndex { get; set; }
		// width in pixels of a bar
		public int BarPitch { get; set; }
		// time at the reference bar
		public double RefTime { get; set; }
	}

	/*
	* Contains data for a ChartPanel
	* There is only a partial update for ChartPanel: data only
	* All other chart panel attributes remain unchanged through the life of a chart.
	* toggling the price axis is a specal case. It is actually a change to the layout of the chart.
	*/
	public class ChartPanelData : IDisposable {
		public int GroupIndex;				// calculation dependency
		public int StackIndex;				// calculation dependency
		public Boolean DataReady;			// has all dependencies been satisfied
		public ChartPanelData() {
			StudyGroups = new List<StudyGroupData>();
			// A new panel counts as ready; a producer has to clear DataReady to mark unmet
			// dependencies.
			DataReady = true;
		}
		public IList<StudyGroupData> StudyGroups { get; set; }
		public PriceAxisPositionFlags PriceAxisPosition { get; set; }

		public void Dispose() {
			if (StudyGroups != null) {
				StudyGroups = null;
			}
		}
	}

	/*
	* Contains the price axis and other attributes of a chart panel used during a layer's full update.
	* It may be possible to cache these.
	*/
	public class ChartPanelFullUpdate : ChartPanelData {
		// PriceAxisDataModel, Height
		public PriceAxisDataModel PriceAxis { get; set; }
		public double Height { get; set; }
	}

	// A StudyGroup is a single row, (mixed sub-indicator studies with multiple instruments)
	public class StudyGroupData : IDisposable {
		public StudyGroupData() {
			this.Studies = new List<StudyData>();
		}
		public int Scale { get; set; } 
		public IList<StudyData> Studies { get; set; }
		public string Symbol { get; set; }

		public void Dispose() {
			if (this.Studies != null) {
				this.Studies = null;
			}
		}
	}

	/*
	* Contains data for a single study, 
	* listening requirements and cache store (chart, layer, study).
	*/
	public class StudyData : IDisposable
	{
		private bool _disposed;

		public StudyData() {
			Lines = new List<StudyLineData>();
			CountSubOverlay = 0;
			CountSubIndicator = 0;
		}
		public IList<StudyLineData> Lines { get; set; }
		public int CountSubOverlay { get; set; }
		public int CountSubIndicator { get; set; }

		public void Dispose() {
			Dispose(true);
		}

		protected virtual void Dispose(Boolean disposing) {
			if (_disposed) {
				return;
			}
			if (Lines != null) {
				Lines = null;
			}
			_disposed = disposing;
		}
	}

	public class StudyFullUpdate : StudyData {
		/// <summary>
		/// Private to this class and separate from the base class's flag, so each level guards its
		/// own cleanup.
		/// </summary>
		private bool _disposed;

		public StudyFullUpdate() {
			Extra = new Dictionary<string, object>();
		}
		public string ID { get; set; }
		public string Name { get; set; }
		// update calculation dependency and used for listening masks
		public StudyFlags Flags { get; set; }
		public StudyTypeFlags TypeFlags { get; set; }
		public Dictionary<string, object> Extra { get; set; }
		public object Inputs { get; set; }
		public int LineIndex { get; set; }
		public string ParamValLabel { get; set; }
		public int Scale { get; set; }
		public int MaxDataScale { get; set; }

		/// <summary>
		/// Clears this class's references first, then passes through to the base, which drops
		/// Lines.
		/// </summary>
		protected override void Dispose(Boolean disposing) {
			if (_disposed) {
				return;
			}
			if (Extra != null) {
				Extra = null;
			}
			if (Inputs != null) {
				Inputs = null;
			}
			_disposed = true;
			base.Dispose(_disposed);
		}
	}

	// Study text (for events)
	public class StudyTextData {
		public string Text { get; set; }
		public string Color { get; set; }
		public Boolean IsUp { get; set; }
		public double Price { get; set; }
		public SignalFlag Signal { get; set; }
		public SentimentFlag Sentiment { get; set; }
		public StudyTextData() {
			// Sentiment is the only member set here; Signal keeps its zero value, None.
			Sentiment = SentimentFlag.Undefined;
		}

		public override Boolean Equals(Object data) {
			StudyTextData std = (StudyTextData)data;
			if (this.Text == std.Text && this.Color == std.Color && this.IsUp == std.IsUp && this.Price == std.Price && this.Signal.Equals(std.Signal)) {
				return true;
			}
			return false;
		}
	}

	/*
	* Contains data for a single study line
	*/
	public class StudyLineData : IDisposable {
		public string Label { get; set; }
		public string Color { get; set; }
		public string DownColor { get; set; }
		public string LightColor { get; set; }
		public string DownLightColor { get; set; }
		public double Width { get; set; }
		public TextDataTypeFlag TextDataType { get; set; }
		public IList<double> Data { get; set; }
		public IList<int> DisplayColor { get; set; }
		public IList<StudyTextData> TextData { get; set; }

		public void Dispose() {
			if (Data != null) {
				Data = null;
			}
			if (DisplayColor != null) {
				DisplayColor = null;
			}
			if (TextData != null) {
				TextData = null;
			}
		}
	}
	
	public class StudyLineFullUpdate : StudyLineData {
		// call graphics support
		public string ID { get; set; }
		// CurveType /* /PlotSubType = /PlotSubTypeV3 */
		public PlotType PlotType { get; set; }
		// PlotSubTypeSlopeHoriz
		public LineType LineType { get; set; }
		public double HorizontalVal { get; set; }
		// Key Level Field Type = Open(priceForBar), Close(priceForBar), High(priceForBar), Low(priceForBar), Any
		public BaseFieldUpdate.FieldType FieldType { get; set; }
		// sub-indicator display
		public int StackIndex { get; set; }
    }

	// SymbolData
	public class SymbolData {
		public string Symbol { get; set; }
		public string Desc { get; set; }
		public string Color { get; set; }
		public int Scale { get; set; }
		public int State { get; set; }
		public string ErrorMessage { get; set; }
	}

	// PriceData for view
	public class PriceData {
		public string Symbol { get; set; }
		public string Color { get; set; }
		public double Price { get; set; }
	}

	// Moving Average parms
	public class MavParms {
		public MovingAverageType AverageType { get; set; }
		public int Period { get; set; }
		public DataSeries Price { get; set; }
	}

	public class PeriodParms {
		public int Period { get; set; }
	}

	public class MacdParms {
		public int Period1 { get; set; }
		public int Period2 { get; set; }
		public int Period3 { get; set; }
	}
	#endregion

	#region Other Data Model Classes
	public class BarWidth1 {
		public BarWidth1(BarWidthVal bw) {
			// Unlike BarWidth, this keeps the width type as the enum's name string.
			Type = bw.WidthType.ToString();
			Width = bw.BarWidth;
		}

		public string Type { get; set; }
		public int Width { get; set; }
	}

	public class BarWidth {
		public BarWidth(BarWidthVal bw) {
			Type = bw.WidthType;
			Width = bw.BarWidth;
		}

		public BarWidthVal.BarWidthType Type { get; set; }
		public int Width { get; set; }
	}

	public class BarWindow {
		public BarWindow(BarWindowState bw) {
			RefTime = bw.RefBarTime.ToTimestamp();
			BarsBack = bw.BarsBack;
			BarsForward = bw.BarsForward;
		}

		public double RefTime { get; set; }
		public int BarsBack { get; set; }
		public int BarsForward { get; set; }
	}

	public class DataRules {
		public DataRules() {
		}

		/// <summary>
		/// Copies the values once, so later changes to the source rules object are not seen here.
		/// NoGap is renamed NoGaps.
		/// </summary>
		public DataRules(SelreVel.Core.API.TSC.DataRules rules) {
			AllData = rules.AllData;
			AllTimes = rules.AllTimes;
			GapFill = rules.GapFill;
			NoGaps = rules.NoGap;
			Sessions = rules.IncludedSessions;
			CacheBar = rules.CacheBar;
		}

		public Boolean AllData { get; set; }
		public Boolean AllTimes { get; set; }
		public Boolean GapFill { get; set; }
		public Boolean NoGaps { get; set; }
		public SelreVel.Core.API.TSC.DataRules.SessionFlags Sessions { get; set; }
		public int CacheBar { get; set; }
	}
	#endregion

	#region TableData

	public class ChartTableData : IDisposable {
		public Dictionary<string, Dictionary<string, Object>> SymbolList;
		public List<double> TimeSeries;
		public int Type;
		public int RefBar;
		public int CurBar;
		public int ChgBar;
		public BarWidthVal BarWidth;
		public MTABBarData MTABBarDay {
			get;
			set;
		}
		
		public ChartTableData() {
			SymbolList = new Dictionary<string, Dictionary<string, Object>>();
		}
		
		public void Dispose() {
		}

		/// <summary>
		/// The inner dictionaries and the time list are emptied in place before the references are
		/// dropped, so any other holder of the same objects sees them empty. Afterwards both fields
		/// are null, and new collections must be assigned before reuse. Dispose does nothing, so
		/// this is the release path.
		/// </summary>
		public void Clear() {
			if (SymbolList != null) {
				foreach (KeyValuePair<string, Dictionary<string, Object>> pair in SymbolList) {
					pair.Value.Clear();
				}
			}

			if (TimeSeries != null) {
				TimeSeries.Clear();
			}

			SymbolList = null;
			TimeSeries = null;
		}
	}

    public class MTABBarData : IDisposable {
		public Boolean Stale { get; set; }
		public int InstrumentType { get; set; }
		public string Symbol { get; set; }
		public DateTime TradingDate { get; set; }
		public double Open { get; set; }
		public double High { get; set; }
		public double Low { get; set; }
		public double Close { get; set; }
		public double Settle { get; set; }
		public UInt64 Volume { get; set; }
		public UInt64 BuyVolume { get; set; }
		public UInt64 SellVolume { get; set; }
		public double Value { get; set; }
		public UInt64 OptInt { get; set; }

		/// <summary>
		/// N/A is NaN for prices and Value, and UInt64.MaxValue for the unsigned counts, which
		/// can't hold NaN or a negative. Readers must test with double.IsNaN and ==
		/// UInt64.MaxValue.
		/// </summary>
		public MTABBarData() {
			// clear
			Symbol = "";
			InstrumentType = 0;
			Stale = false;
			TradingDate = DateTime.MinValue;
			Open = double.NaN;
			High = double.NaN;
			Low = double.NaN;
			Close = double.NaN;
			Settle = double.NaN;
			// use UInt64 max for N/A
			Volume = UInt64.MaxValue;
			BuyVolume = UInt64.MaxValue;
			SellVolume = UInt64.MaxValue;
			Value = double.NaN;
			OptInt = UInt64.MaxValue;
		}
		
		/// <summary>
		/// Resets the same fields as the constructor but keeps Symbol, InstrumentType and Stale.
		/// </summary>
		public void NewDay(DateTime newTradingDate) {
			// clear
			TradingDate = newTradingDate;
			Open = double.NaN;
			High = double.NaN;
			Low = double.NaN;
			Close = double.NaN;
			Settle = double.NaN;
			// use UInt64 max for N/A
			Volume = UInt64.MaxValue;
			BuyVolume = UInt64.MaxValue;
			SellVolume = UInt64.MaxValue;
			Value = double.NaN;
			OptInt = UInt64.MaxValue;
		}

		public MTABBarData Clone() {
			// Every member is a value type or an immutable string, so the copy shares nothing
			// mutable with the source.
			MTABBarData res = new MTABBarData();
			res.Symbol = Symbol;
			res.InstrumentType = InstrumentType;
			res.Stale = Stale;
			res.TradingDate = TradingDate;
			res.Open = Open;
			res.High = High;
			res.Low = Low;
			res.Close = Close;
			res.Settle = Settle;
			res.Volume = Volume;
			res.BuyVolume = BuyVolume;
			res.SellVolume = SellVolume;
			res.Value = Value;
			res.OptInt = OptInt;
			return res;
		}

		/// <summary>
		/// Settle and OptInt are left out when N/A. Other N/A counts print as 18446744073709551615,
		/// and N/A prices print as NaN.
		/// </summary>
		public override string ToString() {
			return "MTABBarData [" + TradingDate + "] " +
				"Symbol = " + Symbol + ", Open = " + Open + ", High = " + High + ", Low = " + Low + ", " +
				"Close = " + Close +
				(double.IsNaN(Settle) ? "" : ", Settle = " + Settle) +
				", Volume = " + Volume +
				", BuyVolume = " + BuyVolume +
				", SellVolume = " + SellVolume +
				", Value = " + Value +
				(OptInt == UInt64.MaxValue ? "" : ", OptInt = " + OptInt);
		}

		public void Dispose() {}
	}
	# endregion
}
	#region Converters

namespace SelreVel.Charts.Converters {
	public class DataSeriesConverter {
		/// <summary>
		/// Keys are lower case and the default comparer is case-sensitive, so "Close" is not found.
		/// </summary>
		private static Dictionary<string, SelreVel.Studies.DataSeries> dictionary;

		static DataSeriesConverter() {
			dictionary = new Dictionary<string, SelreVel.Studies.DataSeries>();
			dictionary.Add("high", SelreVel.Studies.DataSeries.High);
			dictionary.Add("low", SelreVel.Studies.DataSeries.Low);
			dictionary.Add("open", SelreVel.Studies.DataSeries.Open);
			dictionary.Add("close", SelreVel.Studies.DataSeries.Close);
			dictionary.Add("midpoint", SelreVel.Studies.DataSeries.MidPoint);
			dictionary.Add("average", SelreVel.Studies.DataSeries.Average);
			dictionary.Add("firststudy", SelreVel.Studies.DataSeries.FirstStudy);
		}
		
		/// <summary>
		/// Linear scan by value; a value with no entry maps to "close".
		/// </summary>
		public static string ToString(SelreVel.Studies.DataSeries value) {
			foreach (KeyValuePair<string, SelreVel.Studies.DataSeries> pair in dictionary) {
				if (pair.Value.Equals(value)) {
					return pair.Key;
				}
			}
			return "close";
		}
		
		public static SelreVel.Studies.DataSeries ToDataSeries(string key) {
			SelreVel.Studies.DataSeries result;
			// Unknown keys fall back to Close; a null key throws ArgumentNullException from
			// TryGetValue.
			if (! dictionary.TryGetValue(key, out result)) {
				result = SelreVel.Studies.DataSeries.Close;
			}
			return result;
		}

	}
	
	public class MovingAverageTypeConverter {
		/// <summary>
		/// Same scheme as DataSeriesConverter: lower-case, case-sensitive keys, with Simple or
		/// "simple" for anything unmapped, and a null key throws.
		/// </summary>
		private static Dictionary<string, MovingAverageType> dictionary;

		static MovingAverageTypeConverter() {
			dictionary = new Dictionary<string, MovingAverageType>();
			dictionary.Add("simple", MovingAverageType.Simple);
			dictionary.Add("modified", MovingAverageType.Modified);
			dictionary.Add("exponential", MovingAverageType.Exponential);
			dictionary.Add("weighted", MovingAverageType.Weighted);
			dictionary.Add("hamweight", MovingAverageType.HamWeight);
			dictionary.Add("nolag", MovingAverageType.NoLag);
			dictionary.Add("double", MovingAverageType.Double);
			dictionary.Add("triple", MovingAverageType.Triple);
			dictionary.Add("adaptive", MovingAverageType.Adaptive);
			dictionary.Add("leastsquares", MovingAverageType.LeastSquares);
			dictionary.Add("triangular", MovingAverageType.Triangular);
			dictionary.Add("wilder", MovingAverageType.Wilder);
		}
		
		public static string ToString(MovingAverageType value) {
			foreach (KeyValuePair<string, MovingAverageType> pair in dictionary) {
				if (pair.Value.Equals(value)) {
					return pair.Key;
				}
			}
			return "simple";
		}
		
		public static MovingAverageType ToType(string key) {
			MovingAverageType result;
			if (! dictionary.TryGetValue(key, out result)) {
				result = MovingAverageType.Simple;
			}
			return result;
		}
	}
}
#endregion
