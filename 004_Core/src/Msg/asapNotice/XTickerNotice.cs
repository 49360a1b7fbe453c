/*
 * Encodes and decodes the packed XTicker update notice. The packing constructor first sums each
 * packet's size through packedLength so that the base can allocate the exact buffer. It then
 * writes each 7-byte packet header and has each TickerData subclass write its own field and return
 * the next offset. getData walks the buffer once in the other direction and caches the parsed
 * packets, so later calls and ToDebugString share one list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapNotice
{
	/// <summary>
	/// Notice carrying the updates of the XTickers the client has set up. From offset 17, packets:
	/// xtickerID (2), inum (4), field count (1), then each field: field id (1), kind (1: int, 2: double,
	/// 3: string) and its value (4 bytes, 8 bytes of the double's bits, or a string ended by a zero byte).
	/// </summary>
	internal class XTickerNotice : BaseServerNotice
	{
		internal const int DATA_OFFSET = 17;
		/// <summary>
		/// These kind codes go in the second byte of each field, and getData and the pack methods
		/// must agree on them.
		/// </summary>
		internal const int INT_KIND = 1;
		internal const int DOUBLE_KIND = 2;
		internal const int STRING_KIND = 3;

		private List<TickerPacket> packets;

		internal XTickerNotice (byte [] msg) : base (msg)
		{
		}

		/// <summary>writes the packets into a new notice</summary>
		internal XTickerNotice (ICollection<TickerPacket> packets) : base (DATA_OFFSET + packedLength (packets))
		{
			NoticeType = Notice.XTICKER_NOTICE;
			int offset = DATA_OFFSET;
			foreach (TickerPacket packet in packets) {
				BytePacker.pack2ByteNum (Bytes, offset, packet.xtickerID);
				BytePacker.pack4ByteNum (Bytes, offset + 2, packet.inum);
				// The field count is kept in one byte, so it must stay at most 255 for getData to
				// read every field back.
				Bytes [offset + 6] = (byte) packet.tickerDataCollection.Count;
				offset += 7;
				foreach (TickerData td in packet.tickerDataCollection)
					offset = td.pack (Bytes, offset);
			}
		}

		/// <summary>
		/// The total must match what pack writes: a packet with one int field and one double field
		/// needs 7 + 6 + 10 = 23 bytes.
		/// </summary>
		private static int packedLength (ICollection<TickerPacket> packets)
		{
			int len = 0;
			foreach (TickerPacket packet in packets) {
				len += 7;
				foreach (TickerData td in packet.tickerDataCollection)
					len += td.PackedLength;
			}
			return len;
		}

		internal List<TickerPacket> getData ()
		{
			// Every call after the first returns the same list, so a change a caller makes to it
			// is seen by all later readers.
			if (packets != null)
				return packets;
			packets = new List<TickerPacket> ();
			int offset = DATA_OFFSET;
			// Packets are read only while a full 7-byte header still fits, and any trailing bytes
			// shorter than a header are ignored.
			while (offset + 7 <= Bytes.Length) {
				var packet = new TickerPacket (BytePacker.unpack2ByteNum (Bytes, offset), BytePacker.unpack4ByteNum (Bytes, offset + 2));
				int count = Bytes [offset + 6];
				offset += 7;
				for (int i = 0; i < count; i++) {
					int fid = Bytes [offset];
					int kind = Bytes [offset + 1];
					offset += 2;
					switch (kind) {
					case INT_KIND:
						packet.tickerDataCollection.Add (new IntTickerData (fid, BytePacker.unpack4ByteNum (Bytes, offset)));
						offset += 4;
						break;
					case DOUBLE_KIND:
						// A double arrives as its 64 bits, written by DoubleTickerData.pack as the
						// high then the low 4 bytes, and is turned back into the value bit for
						// bit.
						packet.tickerDataCollection.Add (new DoubleTickerData (fid, BitConverter.Int64BitsToDouble (BytePacker.unpack8ByteNum (Bytes, offset))));
						offset += 8;
						break;
					case STRING_KIND:
						string s = BytePacker.unpackString (Bytes, offset);
						packet.tickerDataCollection.Add (new StringTickerData (fid, s));
						// The offset moves past the text and its end byte, so the next field
						// starts right after; for "AB" that is 3 bytes.
						offset += s.Length + 1;
						break;
					default:
						// Parsing stops on any other kind, because the field's length, and so the
						// next offset, cannot be known.
						throw new MsgException ("XTickerNotice: unknown field kind " + kind);
					}
				}
				packets.Add (packet);
			}
			return packets;
		}

		public override string ToDebugString ()
		{
			var sb = new StringBuilder (base.ToString ());
			foreach (TickerPacket packet in getData ())
				sb.Append (" [xticker " + packet.xtickerID + ", inum " + packet.inum + ", " + packet.tickerDataCollection.Count + " fields]");
			return sb.ToString ();
		}

		/// <summary>the fields updated for one instrument of one XTicker</summary>
		internal class TickerPacket
		{
			internal readonly int xtickerID;
			internal readonly int inum;
			internal readonly List<TickerData> tickerDataCollection = new List<TickerData> ();

			internal TickerPacket (int xtickerID, int inum)
			{
				this.xtickerID = xtickerID;
				this.inum = inum;
			}
		}

		internal abstract class TickerData
		{
			internal readonly int fid;

			protected TickerData (int fid)
			{
				this.fid = fid;
			}

			internal abstract int PackedLength { get; }

			/// <summary>writes the field at offset, returns the offset after it</summary>
			internal abstract int pack (byte [] msg, int offset);
		}

		internal class IntTickerData : TickerData
		{
			internal readonly int intVal;

			internal IntTickerData (int fid, int intVal) : base (fid)
			{
				this.intVal = intVal;
			}

			internal override int PackedLength {
				get { return 6; }
			}

			internal override int pack (byte [] msg, int offset)
			{
				msg [offset] = (byte) fid;
				msg [offset + 1] = INT_KIND;
				BytePacker.pack4ByteNum (msg, offset + 2, intVal);
				return offset + 6;
			}
		}

		internal class DoubleTickerData : TickerData
		{
			internal readonly double doubleVal;

			internal DoubleTickerData (int fid, double doubleVal) : base (fid)
			{
				this.doubleVal = doubleVal;
			}

			internal override int PackedLength {
				get { return 10; }
			}

			internal override int pack (byte [] msg, int offset)
			{
				msg [offset] = (byte) fid;
				msg [offset + 1] = DOUBLE_KIND;
				long bits = BitConverter.DoubleToInt64Bits (doubleVal);
				// The high 32 bits go at offset+2 and the low 32 bits at offset+6, which is the
				// layout getData reads with unpack8ByteNum.
				BytePacker.pack4ByteNum (msg, offset + 2, (int) (bits >> 32));
				BytePacker.pack4ByteNum (msg, offset + 6, (int) bits);
				return offset + 10;
			}
		}

		internal class StringTickerData : TickerData
		{
			internal readonly string stringVal;

			internal StringTickerData (int fid, string stringVal) : base (fid)
			{
				this.stringVal = stringVal;
			}

			internal override int PackedLength {
				// The length is two header bytes, then the characters, then one end byte, so "ABC"
				// takes 6.
				get { return 2 + stringVal.Length + 1; }
			}

			internal override int pack (byte [] msg, int offset)
			{
				msg [offset] = (byte) fid;
				msg [offset + 1] = STRING_KIND;
				BytePacker.writeString (msg, stringVal, offset + 2, stringVal.Length + 1);
				return offset + PackedLength;
			}
		}
	}
}
