using System.Collections.Generic;
using SelreVel.Core.Msg.asapClientRqst;

namespace SelreVel.Core.Util
{
	/// <summary>
	/// Hands out the sequence numbers of the requests sent (1 up to MaxSeqNo - 1, then from 1 again,
	/// skipping numbers still waiting for a response) and finds the request that a response's Seqnum
	/// answers. Numbers from MaxSeqNo up belong to the chart core's own requests (its MsgSender),
	/// which may share the gateway's connection.
	/// </summary>
	public class SeqNumHandler
	{
		private const int MAX_SEQ_NO = 32768;
		private const int SEQ_NO_LIMIT = 65536;
		private readonly Dictionary<int, BaseClientSynchRqst> outstanding = new Dictionary<int, BaseClientSynchRqst> ();
		private readonly int first;
		private readonly int limit;
		private int next;

		public SeqNumHandler () : this (1, MAX_SEQ_NO)
		{
		}

		/// <summary>numbers from first up to limit - 1</summary>
		internal SeqNumHandler (int first, int limit)
		{
			this.first = first;
			this.limit = limit;
			next = first;
		}

		/// <summary>the numbers of the chart core's own requests: MaxSeqNo and up</summary>
		internal static SeqNumHandler ForChartCore ()
		{
			return new SeqNumHandler (MAX_SEQ_NO, SEQ_NO_LIMIT);
		}

		public int MaxSeqNo {
			get { return MAX_SEQ_NO; }
		}

		/// <summary>gives rqst the next free sequence number and keeps it until its last response</summary>
		internal int addNewSeqNum (BaseClientSynchRqst rqst)
		{
			lock (outstanding) {
				if (outstanding.Count >= limit - first)
					throw new Msg.MsgException ("No free sequence number: " + outstanding.Count + " requests wait for a response");
				while (outstanding.ContainsKey (next))
					advance ();
				int seqNum = next;
				advance ();
				rqst.Seqnum = seqNum;
				outstanding [seqNum] = rqst;
				return seqNum;
			}
		}

		private void advance ()
		{
			next = next + 1 >= limit ? first : next + 1;
		}

		/// <summary>the request waiting under seqNum, null when none</summary>
		internal BaseClientSynchRqst getOutSeqNum (int seqNum)
		{
			lock (outstanding) {
				BaseClientSynchRqst rqst;
				outstanding.TryGetValue (seqNum, out rqst);
				return rqst;
			}
		}

		internal void clearSeqNum (int seqNum)
		{
			lock (outstanding) {
				outstanding.Remove (seqNum);
			}
		}

		internal void clear ()
		{
			lock (outstanding) {
				outstanding.Clear ();
				next = first;
			}
		}
	}
}
