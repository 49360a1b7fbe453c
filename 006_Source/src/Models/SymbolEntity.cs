using System;
using SQLite;

namespace SQLiteEntity.Models
{
	/// <summary>
	/// A cached symbol (encrypted), its id and the db file that holds its bars (mapping file).
	/// </summary>
	[Table ("SSS1")]
	public class SymbolEntity
	{
		/// <summary>
		/// Keyed by the encoded symbol, so a lookup must first pass the symbol through
		/// DbUtilities.EncryptSymbol.
		/// </summary>
		[PrimaryKey, Column ("SA")]
		public string EncryptSymbol { get; set; }

		/// <summary>
		/// GetSymbolInfoEntityKey shifts this id into the high 16 bits of the int key.
		/// </summary>
		[Column ("SB")]
		public ushort SymbolId { get; set; }

		[Column ("SC")]
		public byte FileId { get; set; }

		[Column ("SD")]
		public DateTime LastEdited { get; set; }
	}

	/// <summary>
	/// A cached bar width of a symbol (mapping file); the key is made by DbUtilities.GetSymbolInfoEntityKey.
	/// </summary>
	[Table ("SSS2")]
	public class SymbolInfoEntity
	{
		/// <summary>
		/// One row per symbol and bar width, because the key packs the symbol id and the bar width
		/// type.
		/// </summary>
		[PrimaryKey, Column ("SA")]
		public int SymbolInfoKey { get; set; }

		[Column ("SB")]
		public string EncryptSymbol { get; set; }

		[Column ("SC")]
		public DateTime LastLookUped { get; set; }

		[Column ("SD")]
		public DateTime LastInserted { get; set; }

		[Column ("SE")]
		public int BarCount { get; set; }

		[Column ("SF")]
		public DateTime LastTimeUpdate { get; set; }

		[Column ("SH")]
		public DateTime Created { get; set; }
	}

	/// <summary>
	/// A db file and the number of symbols it holds (mapping file).
	/// </summary>
	[Table ("FFF")]
	public class FileEntity
	{
		[PrimaryKey, Column ("FA")]
		public byte FileId { get; set; }

		/// <summary>
		/// Held in a byte, so the count ranges from 0 to 255.
		/// </summary>
		[Column ("FB")]
		public byte SymbolCount { get; set; }
	}

	/// <summary>
	/// A setting the cache was made with (mapping file).
	/// </summary>
	[Table ("CCC")]
	public class ConfigEntity
	{
		[PrimaryKey, Column ("CA")]
		public string ConfigName { get; set; }

		[Column ("CB")]
		public string Value { get; set; }
	}
}
