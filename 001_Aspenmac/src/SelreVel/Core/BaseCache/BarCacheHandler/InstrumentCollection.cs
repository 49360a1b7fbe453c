/*
 * Indexes instruments three ways: by id, by symbol wrapped in AspenSymbol, and by server inum
 * masked to its low 21 bits. Update, RemoveSymbol and SwitchInums keep the dictionaries in step,
 * and the lookup methods return null instead of throwing when nothing matches. Count, GetAllInsts
 * and ToString read the id map only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelreVel.Core.API.Util;
using SelreVel.Core.BaseCache.Instruments;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
    class InstrumentCollection
    {
        private IDictionary<int, Instrument> serverInumToInstrumentMap;
        private IDictionary<AspenSymbol, Instrument> symbolToInstrumentMap;
        private IDictionary<int, Instrument> instIdToInstrumentMap;

        internal InstrumentCollection()
        {
            serverInumToInstrumentMap = new Dictionary<int, Instrument>();
            symbolToInstrumentMap = new Dictionary<AspenSymbol, Instrument>();
            instIdToInstrumentMap = new Dictionary<int, Instrument>();
        }

        /// <summary>
        /// Keeps the low 21 bits, so inums differing only above bit 20 share an entry; e.g.
        /// 0x200005 and 0x5 both map to 5.
        /// </summary>
        private int maskedInum(int inum)
        {
            return inum & 0x1FFFFF;
        }

        internal Instrument Find(int instId)
        {
            if (!instIdToInstrumentMap.ContainsKey(instId))
            {
                return null;
            }
            return instIdToInstrumentMap[instId];
        }

        /// <summary>
        /// Removes entries keyed by the instrument's current id, masked inum and symbol; entries
        /// stored under an earlier inum or symbol stay behind.
        /// </summary>
        internal void RemoveSymbol(Instrument inst)
        {
            this.instIdToInstrumentMap.Remove(inst.Id);
            this.serverInumToInstrumentMap.Remove(maskedInum(inst.LookupInum));
            this.symbolToInstrumentMap.Remove(new AspenSymbol(inst.LookupSymbol));
        }

        /// <summary>
        /// Clear out cache
        /// </summary>
        internal void ClearSymbol()
        {
            this.instIdToInstrumentMap.Clear();
            this.serverInumToInstrumentMap.Clear();
            this.symbolToInstrumentMap.Clear();
        }

        /// <summary>
        /// Adds or overwrites all three entries; an inum of 0 is never put in the inum map.
        /// </summary>
        internal void Update(Instrument baseInst)
        {
            this.instIdToInstrumentMap[baseInst.Id] = baseInst;
            this.symbolToInstrumentMap[new AspenSymbol(baseInst.LookupSymbol)] = baseInst;
            if (baseInst.LookupInum != 0)
            {
                this.serverInumToInstrumentMap[maskedInum(baseInst.LookupInum)] = baseInst;
            }
        }

        /// <summary>
        /// Only the inum map changes here; baseInst.LookupInum itself is not updated by this
        /// method.
        /// </summary>
        internal void SwitchInums(Instrument baseInst, int newInum)
        {
            if (baseInst.LookupInum != 0)
            {
                this.serverInumToInstrumentMap.Remove(maskedInum(baseInst.LookupInum));
            }
            if (newInum != 0)
            {
                this.serverInumToInstrumentMap[maskedInum(newInum)] = baseInst;
            }
        }

        /// <summary>
        /// Any exception, including one from building the AspenSymbol, yields null.
        /// </summary>
        internal Instrument FindSymbol(string symbol)
        {
            try
            {
                AspenSymbol aspenSymbol = new AspenSymbol(symbol);
                if (!symbolToInstrumentMap.ContainsKey(aspenSymbol))
                {
                    return null;
                }
                return symbolToInstrumentMap[aspenSymbol];
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal Instrument FindServerInum(int serverInum)
        {
            serverInum = maskedInum(serverInum);
            if (serverInumToInstrumentMap.ContainsKey(serverInum))
            {
                return serverInumToInstrumentMap[serverInum];
            }
            else
            {
                return null;
            }
        }

        internal int Count
        {
            get { return this.instIdToInstrumentMap.Count; }
        }

        /// <summary>
        /// Copies the id map's values under a lock on this instance; any exception gives an empty
        /// list.
        /// </summary>
        internal List<Instrument> GetAllInsts()
        {
            try
            {
                lock (this)
                {
                    return new List<Instrument>(this.instIdToInstrumentMap.Values);
                }
            }
            catch (Exception)
            {
                return new List<Instrument>();
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\nInstrumentCollection:\n");
            foreach (Instrument inst in this.instIdToInstrumentMap.Values)
            {   
                sb.Append(inst.ToString() + "\n");
            }
            return sb.ToString();
        }

        internal void dumpTables()
        {

        }
    }
}
