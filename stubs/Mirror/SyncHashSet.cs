// Stand-in for Mirror.SyncHashSet<T>: a set the server changes and clients copy; the host's client shares it, so it is a plain set.
using System.Collections.Generic;

namespace Mirror
{
    public class SyncHashSet<T>
    {
        readonly HashSet<T> set = new HashSet<T>();

        public bool Add(T item) => set.Add(item);

        public bool Remove(T item) => set.Remove(item);

        public void Clear() => set.Clear();

        public HashSet<T>.Enumerator GetEnumerator() => set.GetEnumerator();
    }
}
