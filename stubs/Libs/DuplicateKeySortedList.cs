// Replacement for MelnoTix.Core.Collections.DuplicateKeySortedList (MelnoTix): own sorted list that keeps duplicate keys.
using System;
using System.Collections.Generic;

namespace MelnoTix.Core.Collections
{
    /// <summary>Pairs sorted by key; equal keys stay in insertion order.</summary>
    public partial class DuplicateKeySortedList<TKey, TValue>
    {
        readonly List<TKey> mKeys = new List<TKey>();
        readonly List<TValue> mValues = new List<TValue>();
        readonly IComparer<TKey> mComparer = Comparer<TKey>.Default;

        public int Count => mKeys.Count;

        public void Add(TKey key, TValue value)
        {
            // Insert after the last key not greater than this one.
            int lo = 0, hi = mKeys.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (mComparer.Compare(mKeys[mid], key) <= 0) lo = mid + 1; else hi = mid;
            }
            mKeys.Insert(lo, key);
            mValues.Insert(lo, value);
        }

        public TValue GetByIndex(int index) => mValues[index];

        public void RemoveAt(int index)
        {
            mKeys.RemoveAt(index);
            mValues.RemoveAt(index);
        }

        public bool ContainsValue(TValue value) => mValues.Contains(value);
        public int IndexOfValue(TValue value) => mValues.IndexOf(value);
    }
}
