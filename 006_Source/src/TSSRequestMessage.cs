using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SQLiteEntity
{
	/// <summary>
	/// A request to the time series server (TSS), sent as json through the blackbox service.
	/// </summary>
	public class TSSRequestMessage
	{
		public string RequestId { get; set; }
		public string APIUrl { get; set; }

		public TSSRequestMessage ()
		{
			// Each request gets a new GUID. LastTimeUpdateMessage overwrites it with a given id.
			RequestId = Guid.NewGuid ().ToString ();
		}

		public string GetData ()
		{
			// Serializes every public property, RequestId and APIUrl included, so any public
			// property added to a subclass is sent too.
			return JsonConvert.SerializeObject (this);
		}
	}

	/// <summary>
	/// Bars of a symbol and bar width. NumBack, NumFwd and RefDate are sent to TSS;
	/// the Actual values are what the chart asked for.
	/// </summary>
	public class GetBarsRequestMessage : TSSRequestMessage
	{
		public string Symbol { get; set; }
		public int BarType { get; set; }
		public int BarWidth { get; set; }
		public bool IncludeOutsideMkt { get; set; }
		public bool Delay { get; set; }
		public bool Snapshot { get; set; }
		public bool DataFillGap { get; set; }
		public RequestTypeEnum RequestType { get; set; }
		public int NumBack { get; set; }
		public int NumFwd { get; set; }
		public DateTime RefDate { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public int ActualNumBack { get; set; }
		public int ActualNumFwd { get; set; }
		public DateTime ActualRefDate { get; set; }
		public GetBarsUpdateType UpdateType { get; set; }
		public DateTime LastEditTime { get; set; }
		public TSSErrCode ResponseTSSErrCode { get; set; }

		public GetBarsRequestMessage ()
		{
			// The TSS route for this request. It is serialized with the message.
			APIUrl = "TimeSeries/GetBars";
		}
	}

	/// <summary>
	/// One bar of a GetBars response.
	/// </summary>
	public class TSSBarResponse
	{
		/// <summary>
		/// LastTimeUpdateMessage reads D as the bar time, and V, A, B and S as volume, ATO volume,
		/// buy volume and sell volume.
		/// </summary>
		public DateTime D { get; set; }
		public double? O { get; set; }
		public double? H { get; set; }
		public double? L { get; set; }
		public double? C { get; set; }
		public double? V { get; set; }
		public double? B { get; set; }
		public double? S { get; set; }
		public double? A { get; set; }
		public double? VA { get; set; }
		public double? OI { get; set; }
	}

	public class GetBarsResponseMessage
	{
		public int ErrCode { get; set; }
		/// <summary>
		/// May be null. LastTimeUpdateMessage checks for this before reading the last bar.
		/// </summary>
		public List<TSSBarResponse> Bars { get; set; }
		public List<string> TimeGap { get; set; }
		public DateTime LastEditTime { get; set; }
		public DateTime LastTimeUpdate { get; set; }
		public GetBarsUpdateType UpdateType { get; set; }

		/// <summary>
		/// Never read from or written to json, so it only holds a value set on this side.
		/// </summary>
		[JsonIgnore]
		public DateTime StampCompleteTime { get; set; }
	}

	/// <summary>
	/// The bar widths of the symbols cached since the last login, for TSS statistics.
	/// </summary>
	public class StatInfoMessage : TSSRequestMessage
	{
		public string TSEPackage { get; set; }
		public Dictionary<string, List<ushort>> StatInfoList { get; set; }

		public StatInfoMessage ()
		{
			APIUrl = "TimeSeries/StatInfo";
			// Created empty so callers can add entries without a null check.
			StatInfoList = new Dictionary<string, List<ushort>> ();
		}

		public void SetTSEPackage (string tsePackage)
		{
			TSEPackage = tsePackage;
		}
	}
}
