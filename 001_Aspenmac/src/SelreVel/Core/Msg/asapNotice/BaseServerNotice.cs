/*
 * Wraps the raw bytes of a notice the server sends on its own and exposes the header shared by
 * every notice: a one-byte notice type at offset 4, a one-byte QData at 5, a two-byte reserved
 * field at 6 and a four-byte expansion value read at 13. Subclasses read their own payload from
 * the same Bytes buffer. MsgName turns the type byte into a readable label for logging. The length
 * constructor builds an outgoing notice by writing the length prefix and marking the message as a
 * server synch message.
 */
using System;
using System.Text;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapNotice {
	using BytePacker = Util.BytePacker;
	
	/// <summary>
	/// Notice send to the client from the server, these are not in response to a request
	/// but are results of asynchronous events occuring on the server.
	/// </summary>
	internal class BaseServerNotice : AspenMsg {

        internal const int NOTICE_OFFSET = 4;                  // defines the notice type field. 
        internal const int QDATA_OFFSET = 5;
        internal const int RESERVED_OFFSET = 6;
        internal const int EXPANSION_OFFSET = 8;
		
		/// <summary>
		/// Any type not listed falls back to the base name plus the type in hex; for example, a
		/// type of 42 that matches none of the cases shows as the base name followed by ":2a".
		/// </summary>
		internal override String MsgName {
			get {
				switch (NoticeType) {
					case Notice.CONTRACT_UPDATE_NOTICE:
					return "Contract Update Notice";
					case Notice.HISTORICAL_UPDATE_NOTICE:
					return "Historical Update Notice";
					case Notice.SYMBOL_CHANGE_NOTICE:
					return "Symbol Change Notice";
					case Notice.NEWS_NOTICE:
					return "News Notice";
					case Notice.NEWS_NOTIFY_NOTICE:
					return "News Notify Notice";
					case Notice.NEWS_DELETE_NOTICE:
					return "News Delete Notice";
					case Notice.TIME_SET_NOTICE:
					return "Time Set Notice";
					case Notice.FIXED_FORMAT_NOTICE:
					return "FF Notice";
					case Notice.FEATURE_CHANGE_NOTICE:
					return "Feature Update";
					case Notice.EXCHANGE_NOTICE:
					return "Exchange Notice";
					case Notice.ALERT_NOTICE:
					return "Alert Notice";
					case Notice.CLOSURE_NOTICE:
					return "Closure Notice";
					case Notice.OBJECT_NOTICE:
					return "Object Notice";
					case Notice.DTN_SEGMENT_LIST_NOTICE:
					return "DTN Segment List Notice";
					case Notice.DTN_SEGMENT_DEF_NOTICE:
					return "DTN Segment Def Notice";
					case Notice.DTN_NEWS_KEYLIST_NOTICE:
					return "DTN News Keylist Notice";
					case Notice.DTN_SEGMENT_CAT_MAP_NOTICE:
					return "DTN Seg Cat Map Notice";
				case Notice.DTN_PAGE_NOTICE:
					return "DTN Page Notice";
				case Notice.DTN_RT_PAGE_NOTICE:
					return "DTN RT Page Notice";
				case Notice.DTN_SEGMENT_NOTICE:
					return "DTN Seg Notice";
				case Notice.FUND_UPDATE_NOTICE:
					return "Fund Update Notice";
				case Notice.JACC_PROFILE_NOTICE:
					return "Jacc Profile Notice";
					case Notice.FLEX_CONTRACT_NOTICE:
					return "Flex Contract Notice";
					case Notice.FLEX_DOM_NOTICE:
					return "Flex DOM Notice";
					case Notice.THAI_NEWS_NOTICE:
					return "Thai News Notice";
					case Notice.BLACK_BOX_NOTICE:
					return "Blackbox Notice";
				case Notice.XTICKER_NOTICE:
					return "XTicker Notice";
				default:
						return base.MsgName + ":" + Convert.ToString(NoticeType,16);                
				}
			}
			
		}
		
		/// <summary>
		/// Reads back as 0 to 255; in the default unchecked context the setter keeps only the low 8
		/// bits of the value, so 0x1FF would be stored as 0xFF.
		/// </summary>
		internal virtual int NoticeType {
			get {
				return Bytes[NOTICE_OFFSET];
			}
			set {
				Bytes[NOTICE_OFFSET] = (byte) value;
			} 
		}
		
		internal virtual int QData {
			get {
				return Bytes[QDATA_OFFSET];
			}
			set {
				Bytes[QDATA_OFFSET] = (byte) value;
			} 
		}
		
		internal virtual int Reserved {
			get {
				return BytePacker.unpack2ByteNum(Bytes, RESERVED_OFFSET);
			}
			set {
				BytePacker.pack2ByteNum(Bytes, RESERVED_OFFSET, (uint)value);
			} 
		}
		
		/// <summary>
		/// Reads and writes four bytes at offset 13, which is EXPANSION_OFFSET plus 5, not at
		/// EXPANSION_OFFSET itself.
		/// </summary>
		protected internal virtual int ExpansionLong {
			get {
				return BytePacker.unpack4ByteNum(Bytes, EXPANSION_OFFSET+5);		
			}
			set {
				BytePacker.pack4ByteNum(Bytes, EXPANSION_OFFSET+5, (uint)value);	
			}
		}
		
		internal BaseServerNotice(byte[] msg) : base(msg) {
		}
		
		/// <summary>
		/// Creates a new BaseServerNotice given the length.
		/// </summary>
		internal BaseServerNotice(int len) : base(len) {
			// The first two bytes hold the length without counting themselves, so a 37-byte buffer
			// carries 35.
			BytePacker.pack2ByteNum(Bytes, 0, (uint)(len - 2));
			MsgType = (int) Msg.ServerSynch;
		} // end constructor
		
		/// <summary>
		/// Default Occurance of VALIDATE_RESP so not to allow Notices be sent back during a VALIDATE_CLIENT, or ONTO Data ports. 			
		/// </summary>
		internal override bool sendIfNotValidated() {
			// Keeps notices from being sent to a client that has not validated; subclasses that
			// must be sent anyway override this to return true.
			return false;
		} // end method
		
        /// <summary>
        /// Combines the decoded type label, QData and expansion value with the base message's own
        /// text.
        /// </summary>
        public override String ToString() {
			StringBuilder sb = new StringBuilder("BaseServerNotice [");
			sb.Append("NoticeType: " + MsgName + ", ");				
			sb.Append("QData: 0x" + Convert.ToString(QData,16) + ", ");				
			sb.Append("ExpLong: 0x" + Convert.ToString(ExpansionLong,16) + ", ");	
			sb.Append(base.ToString() + "]");
			return sb.ToString();
		}
		
	} // end class BaseServerNotice
} // end pkg
