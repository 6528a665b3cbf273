/*
 * Pairs a HashSet for membership with a List for order, so enumeration and ToArray follow the
 * order of first Add. Add and Remove return false and leave both collections unchanged on a
 * duplicate or absent item. Remove also scans the list, so it takes linear time.
 */
using System.Collections.Generic;

namespace MyGeometry
{
    /// <summary>A set of distinct items, enumerated in the order they were added.</summary>
    public class Set<T> : IEnumerable<T>
    {
        private HashSet<T> items = new HashSet<T>();
        private List<T> order = new List<T>();

        public int Count { get { return order.Count; } }

        public bool Add(T item)
        {
            if (!items.Add(item)) return false;
            order.Add(item);
            return true;
        }

        public bool Remove(T item)
        {
            if (!items.Remove(item)) return false;
            order.Remove(item);
            return true;
        }

        public bool Contains(T item) { return items.Contains(item); }

        public T[] ToArray() { return order.ToArray(); }

        public IEnumerator<T> GetEnumerator() { return order.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return order.GetEnumerator(); }
    }
}
