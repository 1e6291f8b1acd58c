// Stand-in for geometry3Sharp (g3): a growable array; a mesh's buffers are views on its own storage.
using System.Collections;
using System.Collections.Generic;

namespace g3
{
    public class DVector<T> : IEnumerable<T>
    {
        readonly List<T> items;

        public DVector() { items = new List<T>(); }

        public DVector(IEnumerable<T> copy) { items = new List<T>(copy); }

        internal DVector(List<T> shared, bool share) { items = shared; }

        public T this[int i]
        {
            get { return items[i]; }
            set { items[i] = value; }
        }

        public int Length => items.Count;

        public void Add(T value) => items.Add(value);

        public T[] ToArray() => items.ToArray();

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
