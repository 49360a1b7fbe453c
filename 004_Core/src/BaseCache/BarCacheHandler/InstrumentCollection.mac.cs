/*
 * Indexes cached instruments three ways: by instrument id, by lookup symbol, and by server inum
 * with only its low 21 bits kept, so a caller can resolve whichever key a message carries. Each
 * map is a ConcurrentDictionary, so lookups read without locking. Update, RemoveSymbol,
 * ClearSymbol and SwitchInums lock on the collection so that all three maps change together. The
 * id map is the reference set: Count, GetAllInsts and the dumps read it, and auditSymbolsAndInums
 * checks the other two maps and each instrument's state against it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections.Concurrent;
using System.Text;

using SelreVel.Logging;

using SelreVel.Core.API.Util;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Main;
using SelreVel.Core.BaseCache.Instruments;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
	class InstrumentCollection
	{
		private static readonly ILog log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

		/// <summary>
		/// Dictionary that maps masked server
		/// inums to instruments
		/// </summary>
		private IDictionary<int, Instrument>
			serverInumToInstrumentMap;

		/// <summary>
		/// Dicrionary that maps symbol values to instruments
		/// </summary>
		private IDictionary<AspenSymbol, Instrument>
			symbolToInstrumentMap;

		/// <summary>
		/// Dicrionary that maps insttrument ids to instruments
		/// </summary>
		private IDictionary<int, Instrument>
			instIdToInstrumentMap;

		internal
		InstrumentCollection ()
		{
			serverInumToInstrumentMap = new ConcurrentDictionary<int, Instrument> ();

			symbolToInstrumentMap = new ConcurrentDictionary<AspenSymbol, Instrument> ();

			instIdToInstrumentMap = new ConcurrentDictionary<int, Instrument> ();
		}

		private static int
		maskedInum (int inum)
		{
			// Keeps the low 21 bits. For example, 0x300005 becomes 0x100005, so inums that differ
			// only above bit 20 share one key.
			return inum & 0x1FFFFF;
		}

		internal Instrument
		Find (int instId)
		{
			Instrument baseInst;
			// Reads without the lock; the concurrent map allows this while writers hold it.
			if (!instIdToInstrumentMap.TryGetValue (instId, out baseInst))
			{
				return null;
			}
			return baseInst;
		}

		internal void
		Update (Instrument baseInst)
		{
			lock (this)
			{
				// Entries are overwritten by key, and an inum of 0 is never added to the inum map.
				instIdToInstrumentMap [baseInst.Id] = baseInst;
				symbolToInstrumentMap [new AspenSymbol (baseInst.LookupSymbol)] = baseInst;
				if (baseInst.LookupInum != 0)
				{
					serverInumToInstrumentMap [maskedInum (baseInst.LookupInum)] = baseInst;
				}
			}
		}

		internal void
		RemoveSymbol (Instrument inst)
		{
			lock (this)
			{
				instIdToInstrumentMap.Remove (inst.Id);
				serverInumToInstrumentMap.Remove (maskedInum (inst.LookupInum));
				symbolToInstrumentMap.Remove (new AspenSymbol (inst.LookupSymbol));
			}
		}

		/// <summary>
		/// Clear out cache
		/// </summary>
		internal void
		ClearSymbol ()
		{
			lock (this)
			{
				instIdToInstrumentMap.Clear ();
				serverInumToInstrumentMap.Clear ();
				symbolToInstrumentMap.Clear ();
			}
		}

		/// <summary>
		/// Re-keys only the inum map from the instrument's current LookupInum to newInum; the
		/// instrument object itself is not changed here.
		/// </summary>
		internal void
		SwitchInums (Instrument baseInst, int newInum)
		{
			lock (this)
			{
				if (baseInst.LookupInum != 0)
				{
					// Remove points to old Inum
					serverInumToInstrumentMap.Remove (maskedInum (baseInst.LookupInum));
				}
				if (newInum != 0)
				{
					// Add map point to new Inum
					serverInumToInstrumentMap [maskedInum (newInum)] = baseInst;
				}
			}
		}

		internal Instrument
		FindSymbol (String symbol)
		{
			try
			{
				// Building the symbol key can throw; that case is logged and treated as not found.
				AspenSymbol aSym = new AspenSymbol (symbol);
				Instrument baseInst;
				if (!symbolToInstrumentMap.TryGetValue (aSym, out baseInst))
				{
					return null;
				}
				return baseInst;
			}
			catch (Exception e)
			{
				log.Error ("Bad symbol <" + symbol + ">", e);
			}
			return null;
		}

		internal Instrument
		FindServerInum (int serverInum)
		{
			// mask out the argo instnum
			serverInum = maskedInum (serverInum);
			Instrument baseInst;
			if (!serverInumToInstrumentMap.TryGetValue (serverInum, out baseInst))
			{
				return null;
			}
			return baseInst;
		}

		internal int
		Count
		{
			get { return instIdToInstrumentMap.Count; }
		}

		/// <summary>
		//  This method return a IList of all instruments
		//  currently in our instrument cache. We don't want
		//  this method to be public, since this is an intenal
		//  class.
		/// </summary>
		/// <returns></returns>
		internal List<Instrument>
		GetAllInsts ()
		{
			try
			{
				lock (this)
				{
					// Returns a snapshot copy, so callers can iterate while the maps change; on an
					// exception an empty list is returned.
					return new List<Instrument> (instIdToInstrumentMap.Values);
				}
			}
			catch (Exception e)
			{
				log.Error (e, e);
				return new List<Instrument> ();
			}
		}

		public override String
		ToString ()
		{
			StringBuilder sb = new StringBuilder ();
			sb.Append ("\nInstrumentCollection:\n");
			// Enumerates without the lock; the concurrent map permits this, so the output may mix
			// in changes made while it runs.
			foreach (var entry in instIdToInstrumentMap)
			{
				Instrument inst = entry.Value;
				sb.Append (inst.ToString () + "\n");
			}
			return sb.ToString ();
		}

		/// <summary>
		/// Returns true when every check passes. The log level is raised for the duration and
		/// restored in finally, even if a check throws.
		/// </summary>
		internal bool
		auditSymbolsAndInums ()
		{
			bool has_error = false;
			try
			{
				LogManager.SetLogLevel (this, LogLevel.DUMP);
				foreach (var entry in instIdToInstrumentMap)
				{
					Instrument inst = entry.Value;
					if (inst != null)
					{
						// Every instrument in the id map must be found by its own symbol and, when
						// its inum is non-zero, by its own inum.
						Instrument found_sym = FindSymbol (inst.LookupSymbol);
						if (found_sym == null)
						{
							log.Error ("AUDIT: instrument " + inst + " Symbol missing from symbolToInstrumentMap");
							has_error = true;
						}
						else if (found_sym != inst)
						{
							log.Error ("AUDIT: instrument " + inst + " Symbol points to " + found_sym);
							has_error = true;
						}

						if (inst.LookupInum != 0)
						{
							Instrument found_inum = FindServerInum (inst.LookupInum);
							if (found_inum == null)
							{
								log.Error ("AUDIT: instrument " + inst + " Inum missing from symbolToInstrumentMap");
								has_error = true;
							}
							else if (found_inum != inst)
							{
								log.Error ("AUDIT: instrument " + inst + " Inum points to " + found_inum);
								has_error = true;
							}
						}

						if (inst.LookupInum == 0)
						{
							// Instruments in these three states are expected to have a non-zero
							// inum.
							switch (inst.State)
							{
								case InstState.TICKMAX:
								case InstState.IMPORTSETTING:
								case InstState.CONFIGURING:
									log.Error ("AUDIT: instrument " + inst + " lookupInum is zero ");
									has_error = true;
									break;
							}
						}

						if (inst.State == InstState.WATCHING)
						{
							if (inst.InstData == null)
							{
								log.Error ("AUDIT: instrument " + inst + " instData is null ");
								has_error = true;
							}
							else if (inst.InstData.ServerInum != inst.LookupInum && !inst.IsPseudo)
							{
								log.Error ("AUDIT: instrument " + inst + " real inum mismatch "
									+ Convert.ToString (inst.InstData.ServerInum, 16)
									+ " vs. "
									+ Convert.ToString (inst.LookupInum, 16));
								has_error = true;
							}
						}
					}
				}
				// The reverse check compares by reference with a linear scan of the id map for
				// each entry, so it grows with the product of the map sizes.
				foreach (var entry in symbolToInstrumentMap)
				{
					Instrument inst = entry.Value;
					if (inst != null)
					{
						bool found = false;
						foreach (var ientry in instIdToInstrumentMap)
						{
							Instrument iinst = ientry.Value;
							if (inst == iinst)
							{
								found = true;
								break;
							}
						}
						if(!found)
						{
							log.Error ("AUDIT: instIdToInstrumentMap does not contain instrument from symbolToInstrumentMap " + inst);
							has_error = true;
						}
					}
				}
				foreach (var entry in serverInumToInstrumentMap)
				{
					Instrument inst = entry.Value;
					if (inst != null)
					{
						bool found = false;
						foreach (var ientry in instIdToInstrumentMap)
						{
							Instrument iinst = ientry.Value;
							if (inst == iinst)
							{
								found = true;
								break;
							}
						}
						if(!found)
						{
							log.Error ("AUDIT: instIdToInstrumentMap does not contain instrument from symbolToInstrumentMap " + inst);
							has_error = true;
						}
					}
				}
				// Bar caches are audited for every instrument reachable through the inum map.
				foreach (var entry in serverInumToInstrumentMap)
				{
					Instrument inst = entry.Value;
					if (inst != null)
					{
						if (!inst.AuditBarCache ())
						{
							has_error = true;
						}
					}
				}
			}
			catch (Exception e)
			{
				log.Error ("Error in audit", e);
			}
			finally
			{
				LogManager.RestoreLogLevel (this);
			}
			return !has_error;
		}

		internal void
		dumpTables ()
		{
			try
			{
				// Logs each map's keys and values between BEGIN and END markers, with the level
				// raised as in the audit.
				LogManager.SetLogLevel (this, LogLevel.DUMP);
				log.Info ("DUMP BEGIN CACHE ID COLLECTION");
				foreach (var entry in instIdToInstrumentMap)
				{
					log.Info ("DUMP KEY [" + entry.Key + "] value [" + entry.Value + "]");
				}
				log.Info ("DUMP END CACHE ID COLLECTION");

				log.Info ("DUMP BEGIN SERVER INUM MAP");
				foreach (var entry in serverInumToInstrumentMap)
				{
					log.Info ("DUMP KEY [" + entry.Key + "] value [" + entry.Value + "]");
				}
				log.Info ("DUMP END SERVER INUM MAP");

				log.Info ("DUMP BEGIN SYMBOL MAP");
				foreach (var entry in symbolToInstrumentMap)
				{
					Instrument inst = entry.Value;
					log.Info ("DUMP KEY [" + entry.Key + "] value [" + (inst == null ? "NULL" : inst.ToFullString ()) + "]");
				}
				log.Info ("DUMP END SYMBOL MAP");
			}
			catch (Exception e)
			{
				log.Error ("Error in DumpTables", e);
			}
			finally
			{
				LogManager.RestoreLogLevel (this);
			}
		}
	}
}
