// Stands in for Wintellect.PowerCollections.OrderedDictionary<TKey,TValue> (PowerCollections
// library): a dictionary that enumerates its entries in key order. SortedDictionary does the work.
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
    public class OrderedDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>
    {
    }
}
