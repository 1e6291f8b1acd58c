// Stand-in for geometry3Sharp (g3): a growable array, indexable by element.
using System.Collections;
using System.Collections.Generic;

namespace g3
{
    public class DVector<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();

        public T this[int i]
        {
            get { return items[i]; }
            set { items[i] = value; }
        }

        public void Add(T value) => items.Add(value);

        public T[] ToArray() => items.ToArray();

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
