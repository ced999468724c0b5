// Stand-in for UnityEngine.InputSystem.Utilities.ReadOnlyArray<T> (Unity Input System package): a read-only view of an array.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public partial struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] mArray;

        public ReadOnlyArray(TValue[] array) { mArray = array; }

        public int Count => mArray?.Length ?? 0;
        /// <summary>
        /// A bad index throws IndexOutOfRangeException here, while Unity's ReadOnlyArray throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TValue this[int index] => mArray[index];

        public TValue[] ToArray() => (TValue[])(mArray?.Clone() ?? new TValue[0]);

        public IEnumerator<TValue> GetEnumerator()
        {
            for (var i = 0; i < Count; ++i) yield return mArray[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
