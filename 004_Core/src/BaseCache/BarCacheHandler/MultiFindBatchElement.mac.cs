/*
 * Holds a growing group of distinct instruments that share one find flag, real-time flag and fund
 * flag, along with when the last instrument was added and whether the group's request has been
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using SelreVel.Core.BaseCache.Instruments;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
	class MultiFindBatchElement
	{
		private DateTime lastAddTime;
		private bool realTime;
		private bool getFund;
		private bool rqstSent;
		private bool isFind;
		IList<Instrument> instrumentSet;

		internal
		MultiFindBatchElement (Instrument firstInstrument, bool isFind, bool realTime, bool getFund)
		{
			instrumentSet = new List<Instrument> ();
			instrumentSet.Add (firstInstrument);
			// The local clock time of the last add, which addInstrument also refreshes.
			lastAddTime = DateTime.Now;
			rqstSent = false;
			this.realTime = realTime;
			this.isFind = isFind;
			this.getFund = getFund;
		}

		internal bool
		RealTime
		{
			get { return realTime; }
		}

		internal bool
		GetFund
		{
			get { return getFund; }
		}

		internal bool
		RequestSent
		{
			get { return rqstSent; }
			set { rqstSent = value; }
		}

		internal DateTime
		LastAddTime
		{
			get { return lastAddTime; }
		}

		internal
		IList<Instrument> InstrumentSet
		{
			get { return instrumentSet; }
		}

		internal bool
		IsFind
		{
			get { return isFind; }
		}

		internal void
		addInstrument (Instrument inst)
		{
			// Duplicates are skipped with a linear Contains, yet the add time still moves forward.
			if (!instrumentSet.Contains (inst))
			{
				instrumentSet.Add (inst);
			}
			lastAddTime = DateTime.Now;
		}
	}
}
