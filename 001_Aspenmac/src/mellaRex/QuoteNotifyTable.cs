/*
 * Keeps only the latest value of each field per symbol and releases one symbol at a time as a
 * notification. Add overwrites a field's value, and GetNotifyQuoteMessage removes the chosen
 * symbol from the table, so a symbol comes back only after a fresh Add. _lstOfSymbolNotify
 * remembers symbols already handed out, so successive calls rotate through the symbols instead of
 * repeating one.
 */
using SelreVel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using IMellaRex;
using IIQInvestService;

namespace mellaRex
{
    public class QuoteNotifyTable
    {
        public string _ClientID = "";

        Dictionary<string, Dictionary<string, string>> _dataTable = new Dictionary<string, Dictionary<string, string>>();
        List<string> _lstOfSymbolNotify = new List<string>();
        int _nHitCounter = 0;



        /// <summary>
        /// Example: adding field 10 of A with 5.1 and then with 5.2 leaves just 5.2 for that field.
        /// </summary>
        public void Add(string strSymbol, string fieldID, string strValue)
        {
            string strKey = strSymbol;
            string strFieldValuePair = string.Format("{0}{1}", fieldID,  strValue);
            lock (_dataTable)
            {
                if(!_dataTable.ContainsKey(strKey))
                {
                    _dataTable.Add(strKey, new Dictionary<string, string>());
                }
                if(!_dataTable[strKey].ContainsKey(fieldID))
                {
                    _dataTable[strKey].Add(fieldID, strValue);
                }
                else
                {// replace content                    
                    _dataTable[strKey][fieldID] = strValue;
                }
            }
        }

        public int Count()
        {
            lock (_dataTable)
            {
                return _dataTable.Count();
            }
        }

        public void GetNotifyQuoteMessage(ref NotifyQuoteSymbol notifyQuoteSymbol)
        {
            notifyQuoteSymbol = new NotifyQuoteSymbol();
            lock (_dataTable)
            {
                // The list is reset once it holds as many symbols as the table. Otherwise it is
                // shorter than the table, so at least one key is missing from it and the loop
                // below always sets tmpSymbolNotify.
                if (_lstOfSymbolNotify.Count >= _dataTable.Count)
                {
                    _lstOfSymbolNotify.Clear();
                }
                if(_dataTable.Count() > 0)
                {
                    Dictionary<string, string> tmpSymbolNotify = null;
                    foreach (var symbolKey in _dataTable.Keys)
                    {
                        if (!_lstOfSymbolNotify.Contains(symbolKey))
                        {
                            _lstOfSymbolNotify.Add(symbolKey);
                            tmpSymbolNotify = _dataTable[symbolKey];
                            notifyQuoteSymbol.Symbol = symbolKey;
                            break;
                        }
                    }
                    
                    foreach(var fvpair in tmpSymbolNotify)
                    {
                        // Field ID and value are joined with no separator; for example, field 10
                        // with value 5.2 gives 105.2.
                        notifyQuoteSymbol.FieldValuePair.Add(string.Format("{0}{1}", fvpair.Key, fvpair.Value));
                    }
                    
                    _dataTable.Remove(notifyQuoteSymbol.Symbol);
                }
            }
           
        }
    }
}
