using SelreVel.Core.API.Util;
using System;

namespace SelreVel.Core.API.XTicker {
	/// <summary>
	/// This class is a container for holding all of the various parameters you can control about an
	/// XTicker session.
	/// </summary>
	public class XTickerFields {

#pragma warning disable
		[Flags]
		public enum xtickerFlags {
			/// <summary>
			/// GT_BY_EXCHANGE is zero, so it cannot be tested as a set bit, and HasFlag on it is
			/// always true. Exchange selection means bit 0 (GT_BY_SYMBOL) is clear.
			/// </summary>
			GT_BY_EXCHANGE = 0,		/* select tickers on exchange type */
			GT_BY_SYMBOL  	= 1,		/* select tickers on inum */
			/// <summary>
			/// Bits 1 to 14 choose the data to include and can be combined freely. For example,
			/// GT_BY_SYMBOL | GT_TRADE | GT_BIDASK is 1 + 2 + 4 = 7.
			/// </summary>
			GT_TRADE		= 1 << 1,	/* include trade data */
			GT_BIDASK		= 1 << 2,	/* include bid/ask data */
			GT_PREV			= 1 << 3,	/* include previous */
			GT_TRADESIZE	= 1 << 4,	/* include trade size */
			GT_VOLUME		= 1 << 5,	/* include volume size */
			GT_SYMBOL		= 1 << 6,	/* include symbol in ticker data */
			GT_TRADETIME	= 1 << 7,	/* include trade time */
			GT_BATE			= 1 << 8,	/* include trade bate code */
			GT_DOSPIN		= 1 << 9,	/* include dospin number from reference */
			GT_BIDASKSIZE	= 1 << 10,	/* include bid/ask size */
			GT_NO_DUPS		= 1 << 11,	/* eliminate dup data on this ticker */
			GT_UNITS		= 1 << 12,	/* include units field with tick values (100ths) */
			GT_OPEN			= 1 << 13,	/* include  "today" open price */
			/// <summary>
			/// The ID of the ticker to stop is given through the second constructor.
			/// </summary>
			GT_DELETE		= 1 << 14,	/* delete (stop) cticker */
		}
#pragma warning restore

		#region Fields
		/// <summary>
		/// Zero means no existing ticker; only the second constructor sets another value.
		/// </summary>
		private int xtickerID = 0;
		private xtickerFlags flags;
		private int cTimer;
		private int iTimer;
		private int rTimer;
		private int type;
		private string inlist;
		#endregion Fields

		#region ctor
		/// <summary>
		/// Create an XTickerFields object which can be passed into the XTickerHandler::RequestFields method to get
		/// a ticker for a set of instruments.
		/// </summary>
		/// <param name="flags">
		/// is a bit field of a number of values that control what data should be sent to the 
		///	client from the server. A list of the options that can be combined are provided in the 
		/// <see cref="XTickerFields.xtickerFlags"/>
		/// </param>
		/// <param name="cTimer">
		/// This value controls how often the server will notify the client of quote updates. 
		/// The value for this parameter is in Milliseconds.
		/// For client side clocking values should be set to 0
		/// and the send and update timers should be matched to clock timers. For derivatives, values
		/// can be .1 s.
		/// </param>
		/// <param name="iTimer">
		/// Controls the change or interval update rate of ticker data in MS. This value has the 
		/// same rules as cTimer
		/// </param>
		/// <param name="rTimer">
		/// Controls the transmission rate of ticker data in MS. This value has the same rules as cTimer.
		/// </param>
		/// <param name="type">
		/// Controls the instrument selection mode. This value should be one of the constants 
		/// in the <see cref="ExchangeData"/> class. If this value is set to 
		/// <see cref="ExchangeData.EXC_INSTRUMENT"/> then the inlist parameter is a list of 
		/// inums seperated by a comma with no white space, otherwise it is a list of exchange tokens seperated
		/// by a comma with no white space
		/// </param>
		/// <param name="inlist">
		/// This is a list of InfoTypes or Exchange Types (depending on which is specified in the type 
		/// paramter). The format of this string should be a list of alphanumeric tokens seperated by a
		/// comma with no whitespace. A comma at the end of the string is optional. Spaces Added for new server
		/// </param>
		public XTickerFields(xtickerFlags flags, int cTimer, int iTimer, int rTimer, int type, string inlist) {
			// A new request carries no ticker ID yet.
			this.xtickerID = 0;
			this.flags = flags;
			this.cTimer = cTimer;
			this.iTimer = iTimer;
			this.rTimer = rTimer;
			this.type = type;
			// inlist is stored as given, with no check of its comma format or of its match with
			// type.
			this.inlist = inlist;
		}

		/// <summary>
		/// Creates a new XTickerFields object.
		/// </summary>
		/// <param name="xTickerID"> is passed in to stop a specified dynamic ticket</param>
		public XTickerFields(int xTickerID, xtickerFlags flags, int cTimer, int iTimer, int rTimer, int type, string inlist) {
			this.xtickerID = xTickerID;
			this.flags = flags;
			this.cTimer = cTimer;
			this.iTimer = iTimer;
			this.rTimer = rTimer;
			this.type = type;
			this.inlist = inlist;
		}
		#endregion ctor

		#region Accessors
		public int XTickerID {
			get {
				return xtickerID;
			}
		}

		public xtickerFlags Flags {
			get {
				return flags;
			}
		}

		public int CTimer {
			get {
				return cTimer;
			}
		}

		public int ITimer {
			get {
				return iTimer;
			}
		}

		public int RTimer {
			get {
				return rTimer;
			}
		}

		public int Type {
			get {
				return type;
			}
		}

		public string Inlist {
			get {
				return inlist;
			}
		}

		#endregion Accessors

		/// <summary>
		/// A handy method for debugging purposes.
		/// </summary>
		/// <returns> a string that contains all the properties.</returns>
		public string toString() {
			// XTickerID is left out of this text.
			return "XTickerFields: " +
				" Flags: " + Flags.ToString() +
				" CTimer: " + CTimer.ToString() +
				" ITimer: " + ITimer.ToString() +
				" RTimer: " + RTimer.ToString() +
				" Type: " + Type.ToString() +
				" Inlist: " + Inlist;
		}
	}
}
