using SQLite;

namespace SQLiteEntity.Models
{
	/// <summary>
	/// One bar of a symbol and bar width, in the symbol's file (table BBB).
	/// BarDateTime is in minutes from 1900 (UTC), see DbUtilities.
	/// </summary>
	[Table ("BBB")]
	public class BarEntity
	{
		/// <summary>
		/// SymbolId, BarWidthType and BarDateTime form one unique index, so a symbol and bar width
		/// hold at most one row per bar time.
		/// </summary>
		[Column ("BA"), Indexed (Name = "BBB_KEY", Order = 1, Unique = true)]
		public int SymbolId { get; set; }

		[Column ("BB"), Indexed (Name = "BBB_KEY", Order = 2, Unique = true)]
		public ushort BarWidthType { get; set; }

		[Column ("BC"), Indexed (Name = "BBB_KEY", Order = 3, Unique = true)]
		public double BarDateTime { get; set; }

		/// <summary>
		/// Value columns are nullable. DbStudyCache reads a null as NaN.
		/// </summary>
		[Column ("BD")]
		public double? Open { get; set; }

		[Column ("BE")]
		public double? High { get; set; }

		[Column ("BF")]
		public double? Low { get; set; }

		[Column ("BG")]
		public double? Close { get; set; }

		[Column ("BH")]
		public double? Volume { get; set; }

		[Column ("BI")]
		public double? BuyVolume { get; set; }

		[Column ("BJ")]
		public double? SellVolume { get; set; }

		[Column ("BK")]
		public double? Value { get; set; }

		[Column ("BL")]
		public double? OpenInterest { get; set; }

		[Column ("BM")]
		public double? ATOVolume { get; set; }
	}

	/// <summary>
	/// A bar time of the time axis of a symbol and bar width (table DDD).
	/// </summary>
	[Table ("DDD")]
	public class DateEntity
	{
		/// <summary>
		/// Same unique key as table BBB: at most one time per symbol, bar width and time.
		/// </summary>
		[Column ("DA"), Indexed (Name = "DDD_KEY", Order = 1, Unique = true)]
		public int SymbolId { get; set; }

		[Column ("DB"), Indexed (Name = "DDD_KEY", Order = 2, Unique = true)]
		public ushort BarWidthType { get; set; }

		[Column ("DC"), Indexed (Name = "DDD_KEY", Order = 3, Unique = true)]
		public double BarDateTime { get; set; }
	}
}
