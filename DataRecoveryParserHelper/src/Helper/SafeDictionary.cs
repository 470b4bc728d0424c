using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SytaRel.Helper
{
    /// <summary>
    /// Thread-safe dictionary shared by the parser thread and the UI thread.
    /// </summary>
    public class SafeDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
        public SafeDictionary()
        {
        }

        public SafeDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
        {
        }
    }
}
