using System.Text;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp {

	/// <summary>
	/// Two layouts share offsets 17-22. The 23-byte main response carries the count and block
	/// sizes. The per-exchange message carries the index, ids, type, open/close times, name and
	/// description. Read only the properties that match the layout; IsMain tells them apart.
	/// </summary>
	class GetExchangeInfoResp : BaseServerSynchResp {
		#region constants
		const int COUNT_OFFSET = 17;
		const int COUNT_LEN = 2;

		const int NAME_BLOCK_SIZE_OFFSET = 19;
		const int NAME_BLOCK_SIZE_LEN = 2;

		const int DESCRIPTION_BLOCK_SIZE_OFFSET = 21;
		const int DESCRIPTION_BLOCK_SIZE_LEN = 2;

		internal const int GET_EXCHANGE_INFO_MAIN_LEN = 23;

		const int INDEX_OFFSET = 17;
		const int INDEX_LEN = 2;

		const int EXCHANGE_OFFSET = 19;
		const int EXCHANGE_LEN = 2;

		const int HOLIDAY_ID_OFFSET = 21;
		const int HOLIDAY_ID_LEN = 1;

		const int FILTER_OFFSET = 22;
		const int FILTER_LEN = 1;

		const int TYPE_OFFSET = 23;
		const int TYPE_LEN = 2;

		/// <summary>
		/// Four sets of three shorts (open, close, duration) take 24 bytes, so the strings start at
		/// 49.
		/// </summary>
		const int OPEN_CLOSE_ARRAY_OFFSET = 25;
		const int OPEN_CLOSE_ARRAY_LEN = 24;

		const int DESCRIPTION_OFFSET = 49;
		#endregion

		#region constructors
		internal GetExchangeInfoResp (byte[] msg) : base (msg) { }
		#endregion

		#region properties
		internal int Count {
			get {
				return BytePacker.unpack2ByteNum (Bytes, COUNT_OFFSET);
			}
		}

		internal int NameBlockSize {
			get {
				return BytePacker.unpack2ByteNum (Bytes, NAME_BLOCK_SIZE_OFFSET);
			}
		}

		internal int DescriptionBlockSize {
			get {
				return BytePacker.unpack2ByteNum (Bytes, DESCRIPTION_BLOCK_SIZE_OFFSET);
			}
		}

		internal int Index {
			get {
				return BytePacker.unpack2ByteNum (Bytes, INDEX_OFFSET);
			}
		}

		internal int Exchange {
			get {
				return BytePacker.unpack2ByteNum (Bytes, EXCHANGE_OFFSET);
			}
		}

		internal int HolidayID {
			get {
				return Bytes [HOLIDAY_ID_OFFSET];
			}
		}

		internal int Filter {
			get {
				return Bytes [FILTER_OFFSET]; 
			}
		}

		internal int Type {
			get {
				return BytePacker.unpack2ByteNum (Bytes, TYPE_OFFSET);
			}
		}

		internal string Name {
			get {
				// The name is the first null-terminated string after the open/close block;
				// DESCRIPTION_OFFSET marks where that string area starts.
				return BytePacker.unpackString (Bytes, DESCRIPTION_OFFSET);
			}
		}

		internal string Description {
			get {
				string name = Name;
				// Description follows the name and its terminator, assuming one byte per
				// character: the name "NYSE" puts it at 49 + 4 + 1 = 54.
				return BytePacker.unpackString (Bytes, DESCRIPTION_OFFSET + name.Length + 1);
			}
		}

		internal OpenCloseTime [] OCA {
			get {
				// Always four entries, read in order; each step advances 6 bytes, ending at offset
				// 49.
				var retVal = new OpenCloseTime [4];
				int wOffset = OPEN_CLOSE_ARRAY_OFFSET;
				for (int i = 0; i < retVal.Length; i++) {
					// Open and close are read signed, the duration unsigned.
					int wOpenHour = BytePacker.unpack2ByteSigned (Bytes, wOffset);
					wOffset += 2;
					int wCloseHour = BytePacker.unpack2ByteSigned (Bytes, wOffset);
					wOffset += 2;
					int wDuration = BytePacker.unpack2ByteNum (Bytes, wOffset);
					wOffset += 2;
					retVal [i] = new OpenCloseTime (wOpenHour, wCloseHour, wDuration);
				}

				return retVal;
			}
		}
		#endregion

		#region properties
		public bool IsMain {
			get {
				// Only an exact 23-byte length is the main form.
				return Bytes.Length == GET_EXCHANGE_INFO_MAIN_LEN;
			}
		}
		#endregion


		#region instance methods
		public override string ToString () {
			var sb = new StringBuilder ("GetExchangeInfoResp [");
			if (Bytes.Length == GET_EXCHANGE_INFO_MAIN_LEN) {
				sb.Append ("Count : " + Count);
				sb.Append (", Name block size : " + NameBlockSize);
				sb.Append (", Description block size : " + DescriptionBlockSize);
			}
			else {
				sb.Append ("Index : " + Index);
				sb.Append (", Name : " + Name);
				sb.Append (" - " + Description);
				sb.Append (", Exchange : " + Exchange);
				sb.Append (", HolidayID : " + HolidayID);
				sb.Append (", Filter : " + Filter);
				sb.Append (", Type : " + Type);
				var oca = OCA;
				sb.Append (", OCA = ");
				for (int i = 0; i < oca.Length; i++)
					sb.Append ("oca[" + i + "] = " + oca [i] + " ");
			}
			sb.Append (" " + base.ToString () + "]");
			return sb.ToString ();
		}
		#endregion
	}

	#region documentation

	/*
	from SelreVel Protocol V3.3
	Response Packet GET_EXCHANGE_INFO

	from SslCommands.h
	#define OK_GET_EXCH_RESP	0x01L

	typedef struct tagSendExchInfoResp:public AsapHeader
	{
		unsigned short count;
		unsigned short nameBlockSize;
		unsigned short descriptionBlockSize;
	} tagSendExchInfoResp;

	typedef struct tagReplyExchInfoResp:public AsapHeader
	{
		unsigned short index;
		unsigned short exchange;
		unsigned char holidayId;
		unsigned char filter;
		unsigned short type;
		short oca [ 4 ] [ 3 ];
	} tagReplyExchInfoResp;

	typedef struct tagReplyExchangeInfo
	{	
		unsigned short index;
		unsigned short exchange;
		unsigned char holidayId;
		unsigned char filter;
		unsigned short type;
		short oca [ 4 ] [ 3 ];
		char nameDesc;
	}RTRpyExchInfo;

	NOTES-------------------		tagSendExchInfoResp : public AsapHeader

	usCommand		= '1'			EXCH_CMD
	usQual			= 'g'			GET_EXCHANGE_INFO_CMD
	unsigned short count				
	unsigned short nameBlockSize
	unsigned short descriptionBlockSize

	usCommand		= 'R'			GET_EXCHANGE_INFO
									return the exchange information
									for a given exchange name

	usCommand		= 'q'			EXCH_CMD
									Resp 1 'q' for each Exchange +
									nay be same as 'R'

	NOTES-------------------		tagReplyExchInfoResp : public AsapHeader

	index						exchange index
	exchange					holiday table id
	holidayId					open/close table id (zone_id)
	filter						flags bitmap 1:1 m/b
	type						Exchange Type
	oca [ 4 ] [ 3 ]				Open/Close Times (4 sets of open/close times)

	NOTES-------------------		tagReplyExchangeInfo : public AsapHeader

	nameDesc					String Array. Name follow by Description

	Nme & Desc have variable sizes starting from 1 byte.
	Hence can not define them as a structure with offsets
	*/
	#endregion
}
