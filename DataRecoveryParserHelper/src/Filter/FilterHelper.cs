using System.Collections.Concurrent;
using System.Collections.Generic;
using SytaRel.Models.Filter;

namespace SytaRel.Helper.Filter
{
    public static class FilterHelper
    {
        /// <summary>
        /// Every filter key a file can carry inside the five masks: one set bit of each mask OR-ed
        /// together, as GetFilterKey builds it for a file.
        /// </summary>
        public static List<int> GetFilterKeys(FilterFileStatusType status, FilterFileType type, FilterFileSizeType size, FilterModifyTimeType time, FilterTagsType tags)
        {
            var keys = new List<int> { 0 };
            foreach (int mask in new[] { (int)status, (int)type, (int)size, (int)time, (int)tags })
            {
                var next = new List<int>();
                for (int bit = 1; bit != 0 && bit <= mask; bit <<= 1)
                {
                    if ((mask & bit) != 0)
                    {
                        foreach (int key in keys)
                        {
                            next.Add(key | bit);
                        }
                    }
                }
                keys = next;
            }
            return keys;
        }

        /// <summary>
        /// The ids stored under the given keys, in a new list the caller may change.
        /// </summary>
        public static List<int> GetValues(SafeDictionary<int, ConcurrentBag<int>> dictionary, List<int> keys)
        {
            var values = new List<int>();
            if (dictionary == null || keys == null)
            {
                return values;
            }
            foreach (int key in keys)
            {
                if (dictionary.TryGetValue(key, out var ids))
                {
                    values.AddRange(ids);
                }
            }
            return values;
        }
    }
}
