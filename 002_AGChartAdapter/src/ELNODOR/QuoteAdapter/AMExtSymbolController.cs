/*
 * Keeps a map from extension symbols to the lookup symbol of the instrument that listed them, and
 * uses it to translate symbols for AMQuoteManager. Before a watch request, FilterExtensionFields
 * strips field ids 200 to 380 from the requested list. When an instrument reports extension
 * symbols, SubscribeExtension records them; GetMainSymbol and GetActualRankingSymbol then resolve
 * names through the map, and UnsubscribeExtension or RemoveExtension drop or blank the entries
 * that belong to one main symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Util;

namespace ELNODOR.QuoteAdapter
{
    public class AMExtSymbolController
    {
        private AMQuoteManager _quoteManager = null;
        /// <summary>
        /// Key is an extension symbol, value the main lookup symbol it belongs to; after
        /// RemoveExtension the value is null while the key stays.
        /// </summary>
        private Dictionary<String, String> _extensionSymbolDict = null;

        public AMExtSymbolController(AMQuoteManager quoteManager)
        {
            _quoteManager = quoteManager;

            _extensionSymbolDict = new Dictionary<String, String>();
        }

        /// <summary>
        /// Runs one filtering pass per symbol against the current fields; because fields is passed
        /// by ref and replaced with a new list, the caller's original list object is not changed.
        /// After the first pass no id in range remains, so later passes return early. Example: [1,
        /// 250, 400] becomes [1, 400], [250] becomes [0], a null fields stays null, and an empty
        /// symbols list leaves fields untouched.
        /// </summary>
        public void FilterExtensionFields(IList<String> symbols, ref IList<int> fields)
        {
            foreach (String s in symbols)
            {
                List<int> filterIds = new List<int>();

                AddFilterFieldId(filterIds, fields, InstField.NEWS_STORY_EXIST.Id);

                FilterExtensionFields(symbols, ref fields, filterIds);
            }
        }

        /// <summary>
        /// Collects, without duplicates, every id in allIds from 200 to 380 inclusive; a null
        /// allIds adds nothing.
        /// </summary>
        private void AddFilterFieldId(List<int> filterIds, IList<int> allIds, int id)
        {
            if (allIds != null)
            {
                foreach (int mid in allIds)
                {
                    if( mid >= 200 && mid <= 380 ) //在报价表中取得options相关属性会出现乱序崩溃的问题，故修改为取得全部313个属性
                    {
                        if (!filterIds.Contains(mid))
                        {
                            filterIds.Add(mid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns with fields unchanged when there are no ids to drop, no symbols or no fields;
        /// otherwise rebuilds fields, keeping the order of the ids that survive.
        /// </summary>
        private void FilterExtensionFields(IList<String> symbols, ref IList<int> fields, List<int> ids)
        {
            if (ids == null || ids.Count == 0)
                return;

            if (symbols == null || symbols.Count == 0)
                return;

            if (fields == null || fields.Count == 0)
                return;

            String symbol = null;

            foreach (String s in symbols)
            {
                symbol = s;

                break;
            }

            //remove the field.
            List<int> remainIds = new List<int>();
            foreach (int fid in fields)
            {
                if (ids.Contains(fid))
                    continue;

                remainIds.Add(fid);
            }
            fields = remainIds;

            //add symbol field.
            if (fields.Count == 0)
            {
                // A request whose every field was dropped is never passed on empty; it falls back
                // to the single id 0.
                fields.Add(0);
            }
        }


        /// <summary>
        /// Maps each extension symbol of baseInst to lookupSymbol, keeping the first mapping when a
        /// symbol is already known, so a later instrument listing the same extension does not take
        /// it over. Every path returns false, so the caller in AMQuoteManager always goes on to
        /// ProcessSymbols.
        /// </summary>
        public bool SubscribeExtension(string lookupSymbol, IInstrument baseInst)
        {
            if (baseInst.InstData == null || baseInst.InstData.ExtensionSymbols == null)
                return false;

            foreach (String symbol in baseInst.InstData.ExtensionSymbols)
            {
                if (!_extensionSymbolDict.ContainsKey(symbol))
                {
                    _extensionSymbolDict[symbol] = lookupSymbol;
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes every entry whose main symbol equals symbol; keys are gathered first because a
        /// Dictionary cannot be changed while its keys are being enumerated.
        /// </summary>
        public void UnsubscribeExtension(string symbol)
        {
            List<String> removedSymbols = new List<String>();

            foreach (String symExt in _extensionSymbolDict.Keys)
            {
                if (_extensionSymbolDict[symExt] == symbol)
                {
                    removedSymbols.Add(symExt);
                }
            }

            foreach (String removedSymbol in removedSymbols)
            {
                _extensionSymbolDict.Remove(removedSymbol);
            }
        }

        public void RemoveExtension(string symbol)
        {
            // Keeps the keys but sets their main symbol to null, so GetMainSymbol later yields
            // null for them; the loop walks a copy of the keys because it writes to the
            // dictionary.
            foreach (String symExt in _extensionSymbolDict.Keys.ToList())
            {
                if(_extensionSymbolDict[symExt] ==  symbol)
                {
                    _extensionSymbolDict[symExt] = null;
                }
            }
        }

        /// <summary>
        /// Returns lookupSymbol only when mainRanking is itself an extension symbol mapped to that
        /// lookupSymbol; otherwise mainRanking comes back. Example: with the map E to M, (E, M)
        /// gives M, while (E, X) gives E and (Z, M) gives Z.
        /// </summary>
        public string GetActualRankingSymbol(string mainRanking, string lookupSymbol)
        {
            String actualSymbol = null;

            if (_extensionSymbolDict.ContainsKey(mainRanking))
            {
                if (lookupSymbol == _extensionSymbolDict[mainRanking])
                {
                    actualSymbol = lookupSymbol;
                }
                else
                {
                    actualSymbol = mainRanking;
                }
            }
            else
            {
                actualSymbol = mainRanking;
            }

            return actualSymbol;
        }

        /// <summary>
        /// Translates an extension symbol to its main symbol, which is null after RemoveExtension;
        /// an unknown symbol is returned as it is.
        /// </summary>
        public string GetMainSymbol(string symExt)
        {
            if (_extensionSymbolDict.ContainsKey(symExt))
            {
                return _extensionSymbolDict[symExt];
            }
            else
            {
                return symExt;
            }
        }
    }
}
