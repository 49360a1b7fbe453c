using System;
using System.Collections.Generic;

namespace SelreVel.Core.API.Util
{
    /// <summary>A dictionary that keeps its keys in order (the holiday tables, the time indices of the time managers).</summary>
    public class AGSortedDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>
    {
        public AGSortedDictionary()
        {
        }

        public AGSortedDictionary(IComparer<TKey> comparer) : base(comparer)
        {
        }
    }
}
