using System;
using System.Collections.Generic;
using SQLiteEntity;

namespace SelreVel.SQLiteEntity.Message
{
	/// <summary>
	/// Sends TSS the last edit time of every cached symbol; TSS answers with the stale ones.
	/// </summary>
	public class ValidateLastEditRequestMessage : TSSRequestMessage
	{
		/// <summary>
		/// The last edit time of each cached symbol, keyed by symbol.
		/// </summary>
		public Dictionary<string, DateTime> LastEditOfSymbols { get; set; }
		public bool Snapshot { get; set; }

		public ValidateLastEditRequestMessage ()
		{
			APIUrl = "TimeSeries/ValidateLastEdit";
		}
	}

	/// <summary>
	/// TSS answer to ValidateLastEditRequestMessage.
	/// </summary>
	public class ValidateLastEditResponseMessage
	{
		/// <summary>
		/// The symbols TSS reports as stale.
		/// </summary>
		public List<string> ClearSymbols { get; set; }
	}

	/// <summary>
	/// Tells the response callback that the whole chart cache is cleared.
	/// </summary>
	public class TSSClearChartCacheRequestMessage : TSSRequestMessage
	{
	}
}
