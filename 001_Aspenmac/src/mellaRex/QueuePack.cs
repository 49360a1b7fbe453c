/*
 * Coalesces quote notifications per symbol into a first-in, first-out queue of symbols. Enqueue
 * appends a notification's field-value strings to that symbol's pending list and queues the symbol
 * only on its first arrival. Dequeue hands back the oldest symbol with everything gathered for it.
 * Both collections change together under one writer lock, so the order list and the dictionary
 * hold the same symbols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IMellaRex;
using IIQInvestService;

namespace mellaRex
{
    public class QueuePack
    {
        private Dictionary<string, List<string>> _kvText = new Dictionary<string, List<string>>();
        private List<string> lstOfValue = new List<string>();
        private ReaderWriterLock _rw = new ReaderWriterLock();
             
        /// <summary>
        /// Example: enqueuing A[x], B[y], A[z] gives Count 2, and Dequeue then returns A with [x,
        /// z]. Any exception is swallowed, which drops that notification.
        /// </summary>
        public void Enqueue(NotifyQuoteSymbol notify)
        {           
            try
            {
                string symbol = notify.Symbol;
                _rw.AcquireWriterLock(-1);
                if (_kvText.ContainsKey(symbol))
                {
                    _kvText[symbol].AddRange(notify.FieldValuePair.ToArray());
                   
                }
                else
                {
                    List<string> lstTemp = new List<string>();
                    lstTemp.AddRange(notify.FieldValuePair.ToArray());
                    _kvText.Add(symbol, lstTemp);
                    lstOfValue.Add(symbol);                    
                }
            }
            catch (Exception)
            { 
            }
            finally
            {
                _rw.ReleaseWriterLock();
            }            
           
        }

        public int Count()
        {
            try
            {
                _rw.AcquireReaderLock(-1);
                return lstOfValue.Count();
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                _rw.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// On an empty queue this returns a fresh NotifyQuoteSymbol whose fields were not set here.
        /// The returned FieldValuePair is the stored list itself, now detached from the queue.
        /// </summary>
        public NotifyQuoteSymbol Dequeue()
        {
            NotifyQuoteSymbol notifyQuoteSymbol = new NotifyQuoteSymbol();
            try
            {
                _rw.AcquireWriterLock(-1);
                if(lstOfValue.Count > 0)
                {
                    string symbol = lstOfValue[0];
                    lstOfValue.RemoveAt(0);

                    notifyQuoteSymbol.Symbol = symbol;
                    notifyQuoteSymbol.FieldValuePair = _kvText[symbol];
                    _kvText.Remove(symbol);
                }
            }
            catch (Exception)
            { 
            }
            finally
            {
                _rw.ReleaseWriterLock();
            }       

            return notifyQuoteSymbol;  
        }

        public void Clear()
        {
            _kvText.Clear();
            lstOfValue.Clear();
        }
    }

}
