/*
 * Indexes QMacro entries twice, by Id and by symbol wrapped in AspenSymbol. Update writes to both
 * maps and overwrites any entry with the same key.
 */
using System;
using System.Collections.Generic;
using SelreVel.Core.API.Instruments;
using System.Text;

using SelreVel.Core.API.Util;

namespace SelreVel.Core.BaseCache.BarCacheHandler
{
	internal class QMacroCollection
	{
		IDictionary<AspenSymbol, QMacro> symbolToQMacroMap;

		IDictionary<int, QMacro> qMacroIdToQMacroMap;

		internal QMacroCollection()
		{
			symbolToQMacroMap = new Dictionary<AspenSymbol, QMacro>();
			qMacroIdToQMacroMap = new Dictionary<int, QMacro>();
		}

		internal void Update(QMacro qMacro)
		{
			qMacroIdToQMacroMap[qMacro.Id] = qMacro;
			// If a QMacro's symbol changes between updates, the entry under the old symbol stays
			// in this map.
			symbolToQMacroMap[new AspenSymbol(qMacro.Symbol)] = qMacro;
		}

		internal QMacro FindSymbol(string symbol)
		{
			AspenSymbol sym = new AspenSymbol(symbol);
			return this.symbolToQMacroMap.ContainsKey(sym) ? this.symbolToQMacroMap[sym] : null;
		}

		internal List<QMacro> GetAllQMacros()
		{
			try
			{
				lock (this)
				{
					// Copies the values so the caller gets its own list; any exception yields an
					// empty list instead.
					return new List<QMacro>(qMacroIdToQMacroMap.Values);
				}
			}
			catch (Exception)
			{
				return new List<QMacro>();
			}
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\nInstrumentCollection:\n");
			foreach (QMacro instrument in this.qMacroIdToQMacroMap.Values)
			{
				sb.Append(instrument.ToString() + "\n");
			}
			return sb.ToString();
		}

		internal void dumpTables()
		{
		}
	}
}
