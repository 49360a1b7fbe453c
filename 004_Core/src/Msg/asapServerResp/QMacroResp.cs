using System;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>
	/// Server responses to QMacrosRqst: the first gives the length of the whole (uncompressed) data
	/// (17, 4 bytes); the next carry parts of segments from 17, QData telling whether the part ends its
	/// segment (0x01) and whether the segment is compressed (0x02).
	/// </summary>
	internal class QMacroResp : BaseServerSynchResp
	{
		private const int DATA_OFFSET = 17;
		internal const int END_OF_SEGMENT = 0x01;
		internal const int COMPRESSED = 0x02;

		internal QMacroResp (byte [] msg) : base (msg)
		{
		}

		/// <summary>the first response</summary>
		internal QMacroResp (int seqNum, int dataLength) : base (DATA_OFFSET + 4, seqNum)
		{
			Service = ServiceCode.QMACROS;
			BytePacker.pack4ByteNum (Bytes, DATA_OFFSET, dataLength);
		}

		/// <summary>a part of a segment</summary>
		internal QMacroResp (int seqNum, byte [] part, bool endOfSegment, bool compressed) : base (DATA_OFFSET + part.Length, seqNum)
		{
			Service = ServiceCode.QMACROS;
			QData = (endOfSegment ? END_OF_SEGMENT : 0) | (compressed ? COMPRESSED : 0);
			Array.Copy (part, 0, Bytes, DATA_OFFSET, part.Length);
		}

		internal int DataLength {
			get { return BytePacker.unpack4ByteNum (Bytes, DATA_OFFSET); }
		}

		internal byte [] PartialSegment {
			get {
				var part = new byte [Bytes.Length - DATA_OFFSET];
				Array.Copy (Bytes, DATA_OFFSET, part, 0, part.Length);
				return part;
			}
		}

		internal bool EndOfSegment {
			get { return (QData & END_OF_SEGMENT) != 0; }
		}

		internal bool Compressed {
			get { return (QData & COMPRESSED) != 0; }
		}
	}
}
