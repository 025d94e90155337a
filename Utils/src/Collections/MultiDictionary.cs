/*
 * Maps each key to a list of values. Adding creates the list on demand, and removing through
 * RemoveValue or RemoveAllValue drops the key once its list becomes empty.
 */
using System;
using System.Collections.Generic;


namespace Utils.Collections
{
    public class MultiDictionary<T, K> : Dictionary<T, List<K>>
    {
        /// <summary>
        /// This also replaces a null list that was stored through the inherited indexer, so the Add
        /// and AddRange calls that follow always get a list.
        /// </summary>
        private void EnsureKey(T key)
        {
            if (!ContainsKey(key))
            {
                this[key] = new List<K>(1);
            }
            else
            {
                if (this[key] == null) this[key] = new List<K>(1);
            }
        }

        public void AddValue(T key, K newItem)
        {
            EnsureKey(key);
            this[key].Add(newItem);
        }

        public void AddValues(T key, IEnumerable<K> newItems)
        {
            EnsureKey(key);
            this[key].AddRange(newItems);
        }

        public bool RemoveValue(T key, K value)
        {
            // The result is false only when the key is missing. It is true even when the value was
            // not in the list.
            if (!ContainsKey(key)) return false;
            this[key].Remove(value);
            if (this[key].Count == 0) Remove(key);

            return true;
        }

        public bool RemoveAllValue(T key, Predicate<K> match)
        {
            if (!ContainsKey(key)) return false;
            this[key].RemoveAll(match);
            if (this[key].Count == 0) Remove(key);

            return true;
        }
    }
}
