using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp {
	/// <summary>
	/// Serves both message kinds: a summary carrying the total entry count, and one message per
	/// category with its name and menu choice.
	/// </summary>
	class GetDTNNewsCategoriesResp : BaseServerSynchResp {
		#region constants
		const int CATEGORY_OFFSET = 17;
		const int CATEGORY_LEN = 2;

		const int NAME_OFFSET = 19;
		#endregion

		#region constructors
		internal GetDTNNewsCategoriesResp (byte[] msg) : base (msg) { }
		#endregion

		#region properties
		internal int TotalEntries {
			get {
				// Reads the same two bytes at 17 as Category; which meaning applies depends on the
				// message kind.
				return BytePacker.unpack2ByteNum (Bytes, CATEGORY_OFFSET);
			}
		}

		internal int Category {
			get {
				return BytePacker.unpack2ByteNum (Bytes, CATEGORY_OFFSET);
			}
		}
		
		internal string Name {
			get {
				return BytePacker.unpackString (Bytes, NAME_OFFSET);
			}
		}

		internal string MenuChoice {
			get {
				// Skips the name and its terminating byte, assuming one byte per character: the
				// name "News" puts the menu choice at 19 + 4 + 1 = 24.
				return BytePacker.unpackString (Bytes, NAME_OFFSET + Name.Length + 1);
			}
		}
		#endregion

		#region instance methods
		public override string ToString () {
			// Only a message longer than 19 bytes has a name; shorter ones print the total.
			if (Bytes.Length > NAME_OFFSET) {
				return "GetDTNNewsCategoriesResp Category " + Category + 
					", Name " + Name +
					", MenuChoice " + MenuChoice;
			}
			return "GetDTNNewsCategoriesResp TotalEntries " + TotalEntries; 
		}
		#endregion

	}

	#region documentation
	/*
	from ServerCommands.h
	
	typedef struct tagSSLReceiveDTNNewsCategory : public AsapHeader
	{
		short category;
		char name [ DTN_NEWS_CATEGORY_NAME_SZ + 1 ];
		char reserved [ DTN_NEWS_CATEGORY_RESERVED_SZ + 1 ];
	} RTReceiveDTNNewsCategory;

	typedef struct tagSSLReceiveDTNNewsCategories : public AsapHeader
	{
		unsigned short totalEntries;
		RTReceiveDTNNewsCategory categories [ 1 ];
	} RTReceiveDTNNewsCategories;

	*/

	/*
	from SslAPI.h

	#define SSL_EHNCD_GET_DTN_NEWS_CATEGORIES		'V'	// EHNCD_GET_DTN_NEWS_CATEGORIES

	typedef struct tagSendDTNNewsCategoriesRequest : public AsapHeader
	{
	} RTSendDTNNewsCategoriesRequest;

	#define SSL_DTN_NEWS_CATEGORIES_LEN sizeof ( RTSendDTNNewsCategoriesRequest )
	
	NOTES-------------------		RTSendDTNNewsCategoriesRequest : public AsapHeader

	usSimpleType	= 6321			SSLTypeEHNCD
	usSubType		=	10			SSLEHNCDSubTypeRequest
	usCommand		= 'V'			SSL_EHNCD_GET_DTN_NEWS_CATEGORIES

	*/
	#endregion
}
