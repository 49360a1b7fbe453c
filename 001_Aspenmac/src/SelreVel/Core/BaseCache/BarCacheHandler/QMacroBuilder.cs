/*
 * Reassembles a QMacro response that arrives over several messages, then parses it as option-list
 * records or as symbols. The first message given to AddData only supplies the expected total
 * length. Later messages fill a fixed buffer, and each end-of-segment message decompresses or
 * copies that buffer into the finished list. Once those lengths reach the total, GetOptList or
 * GetSymbolList reads the result, depending on the constructor flag.
 */
using System;
using System.Collections.Generic;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.Util;
using SelreVel.Core.API.Util;


namespace SelreVel.Core.BaseCache.BarCacheHandler
{
	internal class QMacroBuilder
	{
		private const int MAX_SEGMENT_SIZE = 16000;
		private const int OPT_LIST_RECORD_LEN = 32;

		private bool firstMsg;
		private int cumulativeLength;
		private int finalLength;
		private bool isOptList;

		private byte[] segment;
		private int segmentIndex;

		private List<byte[]> finishedSegments;

		internal QMacroBuilder(bool isOptList)
		{
			this.firstMsg = true;
			this.isOptList = isOptList;
			this.finishedSegments = new List<byte[]>();
			resetSegment();
		}

		private void resetSegment()
		{
			this.segment = new byte[MAX_SEGMENT_SIZE];
			this.segmentIndex = 0;
		}

		/// <summary>
		/// Returns true only on the call that completes the response; the first call always returns
		/// false.
		/// </summary>
		internal bool AddData(QMacroResp msg)
		{
			if (firstMsg)
			{
				finalLength = msg.DataLength;
				firstMsg = false;
				return false;
			}

			if (IsFinished)
				throw new ArgException("Adding to already finished message");

			addSegmentBytes(msg.PartialSegment);

			if (msg.EndOfSegment)
				updateFinishedSegments(msg.Compressed, segmentIndex);

			return IsFinished;
		}

		private void addSegmentBytes(byte[] partialSegment)
		{
			// The check is made on raw bytes before decompression, so any partial that would bring
			// the buffer to 16000 bytes or more is rejected.
			if (segmentIndex + partialSegment.Length >= MAX_SEGMENT_SIZE)
				throw new ArgException("QMacro response data overflow");

			Array.Copy(partialSegment, 0, segment, segmentIndex, partialSegment.Length);
			segmentIndex += partialSegment.Length;
		}

		private byte[] uncompress(byte[] segment, bool compressed, int segmentLen)
		{

            byte[] data;
			if (compressed) {
				try {
					Compression comp = new Compression ();
					data = comp.uncompressedData (segment);
				} catch (Exception e) {
					throw new ArgException ("Oops " + e);
				}
			} else {
				// Uncompressed segments are trimmed to the bytes actually received, because the
				// buffer is always allocated at full size.
				byte[] returnedData = new byte[segmentLen];
				for (int i = 0; i < segmentLen; i++) {
					returnedData [i] = segment [i];
				}
				return returnedData;
			}
			return data;
		}

		private void updateFinishedSegments(bool compressed, int segmentLen)
		{

			byte[] unCompressedSeg = uncompress(this.segment, compressed, segmentLen);
			this.finishedSegments.Add(unCompressedSeg);
			this.cumulativeLength += unCompressedSeg.Length;
			resetSegment();
		}

		internal bool IsFinished
		{
			// Requires exact equality: for example, a total of 5000 is met by segments that come
			// to 3000 and 2000 bytes after decompression.
			get { return (cumulativeLength == this.finalLength); }
		}

		internal bool IsOptList
		{
			get { return isOptList; }
		}

		internal List<QMacroOptList> GetOptList()
		{
			if (!IsOptList || !IsFinished)
				return null;

			List<QMacroOptList> opt = new List<QMacroOptList>();
			foreach (byte[] seg in this.finishedSegments)
			{
				byte[] rawData = seg as byte[];
				int i = 0;
				// Only whole 32-byte records are read, so a 100-byte segment yields at most
				// records 0, 1 and 2 and its last 4 bytes are ignored; an Inum of 0 ends the scan
				// of that segment.
				while ((i + 1) * OPT_LIST_RECORD_LEN <= rawData.Length)
				{
					QMacroOptList optItem = new QMacroOptList(rawData, i);
					if (optItem.Inum == 0)
						break;

					opt.Add(optItem);
					i++;
				}

			}

			return opt;
		}

		internal List<string> GetSymbolList()
		{
			if (IsOptList || !IsFinished)
				return null;

			List<string> symbols = new List<string>();
			foreach (byte[] seg in this.finishedSegments)
			{
				// Each segment is read as one packed string from offset 0; a null result adds
				// nothing, otherwise the string is split on commas and spaces.
				string s = BytePacker.unpackString(seg as byte[], 0);
				if (s != null)
				{
					foreach (string sym in s.Split(separators))
						symbols.Add(sym);
				}
			}

			return symbols;
		}

		private static char[] separators = { ',', ' ' };
	}
}
