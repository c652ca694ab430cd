// Stand-in for Unity's Input System UnityEngine.InputSystem.Utilities.ReadOnlyArray<T>: a read-only view over an array.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>
    /// Views only whole arrays, unlike the Input System's, which can also view a start-and-length
    /// slice.
    /// </summary>
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] m_Array;
        private readonly int m_Length;

        public ReadOnlyArray(TValue[] array)
        {
            m_Array = array;
            m_Length = array != null ? array.Length : 0;
        }

        public int Count => m_Length;

        public TValue this[int index]
        {
            get
            {
                if (index < 0 || index >= m_Length)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return m_Array[index];
            }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            for (var i = 0; i < m_Length; i++)
                yield return m_Array[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
