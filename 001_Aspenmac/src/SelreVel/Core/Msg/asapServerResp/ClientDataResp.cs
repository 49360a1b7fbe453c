using System;

using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp {
	/// <summary>
	/// The file-info fields are type flags at byte 17, the low date at 18-21, the high date at
	/// 22-25 and the size at 26-29. Data reads from byte 19 on, over the same bytes.
	/// </summary>
	class ClientDataResp : BaseServerSynchResp {

		#region constants

		// crucial constants
		const int LEN_OFFSET = 17;
		const int LEN_LEN = 2;
		const int DATA_OFFSET = 19;

		const int TYPE_INFO_OFFSET = 17;
		const int TYPE_INFO_LEN = 1;
		
		const int MOD_DATE_LOW_OFFSET = 18;
		const int MOD_DATE_LOW_LEN = 4;
		
		const int MOD_DATE_HIGH_OFFSET = 22;
		const int MOD_DATE_HIGH_LEN = 4;
		
		const int FILE_SIZE_OFFSET = 26;
		const int FILE_SIZE_LEN = 4;
		
		const int MSG_LEN = 30;

		// masks
		const int EXISTS_MASK = 0x01;
		const int DIR_MASK = 0x02;
		#endregion

		#region data members
		byte[] cachedData;
		#endregion

		#region constructors
		internal ClientDataResp (byte [] msg) : base (msg) { }
		#endregion

		#region properties
		internal byte [] Data {
			get {
				if (cachedData == null) {
					// A message with nothing past byte 19 yields an empty array, never null.
					// Either result is cached.
					if (Bytes.Length > DATA_OFFSET) {
						cachedData = new byte [Bytes.Length - DATA_OFFSET];
						for (int i = 0; i < cachedData.Length; i++)
							cachedData [i] = Bytes [DATA_OFFSET + i];
					}
					else
						cachedData = new byte [0];
				}

				return cachedData;
			}
		}
		#endregion

		#region instance methods
		public bool isFinal () {
			// Per the notes below, a clear signal bit means final and a set bit means more
			// follows.
			return ! SignalBit;
		}

		public bool fileExists () {
			// Bit 0x01 is set if the item exists; bit 0x02 is set if it is a directory.
			return (Bytes [TYPE_INFO_OFFSET] & EXISTS_MASK) != 0;
		}

		public bool isDirectory () {
			return (Bytes [TYPE_INFO_OFFSET] & DIR_MASK) != 0;
		}

		/// <summary>
		/// Per the notes below, the low part is (seconds within the day * 1000) / 256 and the high
		/// part is whole days. For example, nTime 90000 gives high 1 and low 3600000 / 256 = 14062.
		/// </summary>
		public long modDateLow () {
			return BytePacker.unpack4ByteNum (Bytes, MOD_DATE_LOW_OFFSET);
        }

		public long modDateHigh () {
			return BytePacker.unpack4ByteNum (Bytes, MOD_DATE_HIGH_OFFSET);
		}

		public long fileSize () {
			return BytePacker.unpack4ByteNum (Bytes, FILE_SIZE_OFFSET);
		}

		public override string ToString () {
			// Only a successful response adds the final flag to the text.
			if (wasSuccessful ()) {
				return "ClientDataResp final " + isFinal () + base.ToString ();
			}
			return base.ToString ();
		}
		#endregion
	}

	#region documentation
	/*
	from ServerCommands.h

	typedef struct SSLClientData : AsapHeader
	{
		unsigned char signal : 1;	  // signal bit value (0=final,1=not final)
		unsigned char : 7;
		char TypeInfo;			      // Type of file/dir bit meanings
		long ModifedDate;			  // Last Modified Date
		//    Two part dollar value in Lo Hi order. Low store cents, High store dollars
		//    ModDateLow = (long)( ((nTime%86400LL)*1000LL)/256LL );
		//    ModDateHigh = (long)(nTime/86400LL);

		unsigned long FileSize;			   // File size (bytes)
		unsigned short RootIndex;

	#ifdef GUA_NOVITAS
		NVChar CmdData [ 1 ];       // Command Data
	#else
		char CmdData [ 1 ];         // Command Data
	#endif

	} ClientDataResp;

	NOTES-------------------		typedef struct SSLClientData : AsapHeader

	signal       == ( ( (m_Cmd.signal) == 0) ? TpSignalFinal : TpSignalContinue )

			0x01 if it is last message for a given slot or hour;
			0x00 if more information for the same slot or hour

	usSimpleType  = 1411		Usage message
	usSubType  	  = 4

	typedef struct tagClientDataResp : public AsapHeader
	{
		unsigned char signal : 1;	// signal bit value (0=final,1=not final)
		unsigned char : 7;
		char TypeInfo;		    // Type of file/dir bit meanings
		//    #define SSLTypeInfoExists	0x01	// TRUE if file/dir exists otherwise
												doesn't or *privilege error*		NOTES

		//    #define SSLTypeInfoDir		0x02	// TRUE if requested item is a dir otherwise file
		long ModifedDate;			// Last Modified Date
		//    Two part dollar value in Lo Hi order. Low store cents, High store dollars
		//    ModDateLow = (long)( ( (nTime % 86400LL)*1000LL)/256LL );
		//    ModDateHigh = (long)(nTime / 86400LL);

		ulong FileSize;			    // File size (bytes)

	} tagClientDataResp;

	*/
	#endregion
}
