using System;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp {
	/// <summary>
	/// FastFacts page response: page number at 17, compressed size at 19, compressed page data from
	/// 21.
	/// </summary>
	class GetFFResp : BaseServerSynchResp {
		#region constants
		const int PAGE_OFFSET = 17;
		const int PAGE_LEN = 2;

		const int COMPRESSED_SIZE_OFFSET = 19;
		const int COMPRESSED_SIZE_LEN = 2;
		const int DATA_OFFSET = 21;

		const int PAGE_TYPE_MASK = 0x01;
		#endregion

		#region data members
		byte [] cachedData;
		#endregion

		#region constructors
		internal GetFFResp (byte [] msg) : base (msg) { }
		#endregion

		#region properties
		internal int Page {
			get {
				return BytePacker.unpack2ByteNum (Bytes, PAGE_OFFSET);
			}
		}

		internal int PageType {
			get {
				// Only the low bit of header byte 8 is kept, so this is 0 or 1; TypeChar maps 0 to
				// 'K' and anything else to 'T'.
				return Bytes [8] & PAGE_TYPE_MASK;
			}
		}

		internal byte [] Data {
			get {
				// Decompressed once on first access and reused afterwards.
				if (cachedData == null) {
					var c = new Compression ();
					cachedData = c.uncompressedData (CompressedDataSegment);
				}

				return cachedData;
			}
		}

		int CompressedSize {
			get {
				return BytePacker.unpack2ByteNum (Bytes, COMPRESSED_SIZE_OFFSET);
			}
		}

		byte [] CompressedDataSegment {
			get {
				// Copies from offset 21 to the end of the buffer; the length comes from the
				// buffer, not from CompressedSize.
				var cData = new byte [Bytes.Length - DATA_OFFSET];
				for (int i = 0; i < cData.Length; i++)
					cData [i] = Bytes [i + DATA_OFFSET];
				return cData;
			}
		}
		#endregion

		#region instance methods
		char TypeChar (int type) {
			switch (type) {
			case 0:
					return 'K';
			default:
					return 'T';
			}
		}

		public override string ToString () {
			// Page details are printed only for a successful response.
			if (wasSuccessful ()) {
				return "GetFFResp page " + Page +
					", pageType " + TypeChar (PageType) +
					", compressSize " + CompressedSize +
					" " + base.ToString ();
			}
			return base.ToString ();
		}
		#endregion
	}

	#region documentation
	/*
	from Aspen API Protocol V3.1.docx

	Get FastFacts Response
	•	Signal Type -	0x80 for mid;
					0x00 for final
	•	Msg Type -	pkt_ssl_resp (0x53)
	•	Compression -	0x03 -zlib, 0x02-gzip
	•	Check Sum=> No Checksum

	Offset	Type	Name						Contents

	0		short	sSocketMsgLen				Size of message; should be remainder of all data
	2		unsigned short usSimpleType	= 1411
	4		unsigned short usSubType	= 4
	6		unsigned long	ltxn
	10		unsigned char	ucDestinationSite	= LOCAL_SITE
	11		unsigned char	ucReqCode			= SSL_SYNCH_REQ
	12		unsigned char	ucStatus			= SSL_GOOD_STATUS
	13		unsigned char	ucDataFormat		= 0
	14		char			ucDescription		= '\0'
	15		unsigned char	ucSourceSSLVersion	= SSL_VERSION_140
	16		unsigned char	ucCompression		= ZLIB_COMPRESSION
	17		unsigned short	usPage
	19		unsigned short	usCompressedSize	zlib or gzip compressed length
	21		char	0x00	compressed data

	Page contains the page number.
	Bit 0 of Page specifies the "mode", either "By-K" or "by-T",
	The compression type is read from	uchar ucCompression;

	typedef struct tagSSLFastFactsPage : public AsapHeader
	{
		uint16_t Page;
		uint16_t CompressedSize;
		unsigned char CompressedData [ 1 ];
	} RTGetFastFactsPageResp;

	*/
	#endregion
}
