// Stand-in for DynamicDataDisplay's RingArray (a WPF charting library that no package registry serves):
// only the members the program calls, written from its callers.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Research.DynamicDataDisplay.Common
{
    /// <summary>A collection that keeps the newest <c>capacity</c> items.</summary>
    public class RingArray<T> : IEnumerable<T>
    {
        private readonly Queue<T> _items = new Queue<T>();
        private readonly int _capacity;

        public RingArray(int capacity)
        {
            this._capacity = capacity;
        }

        public void Add(T item)
        {
            this._items.Enqueue(item);
            if (this._items.Count > this._capacity)
            {
                this._items.Dequeue();
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this._items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
