/*
 * Moves a dictionary value from one key to another, and returns false when the old key is missing.
 */
using PELTELOR.ElreVia;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.CFCObject
{
    public static class MethodExtensions
    {
        public static bool ChangeKey<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
        {
            TValue value;
            if (!dict.TryGetValue(oldKey, out value))
                return false;

            dict.Remove(oldKey);
            // The indexer replaces any value already at newKey rather than throwing.
            dict[newKey] = value;
            return true;
        }
    }
}
