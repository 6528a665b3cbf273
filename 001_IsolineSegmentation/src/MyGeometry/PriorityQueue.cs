/*
 * Keeps the elements in a binary min-heap stored in a list, where the children of slot i are at
 * 2i+1 and 2i+2. Every move goes through Swap, so each element's PQIndex always matches its slot.
 * Insert sifts up, DeleteMin sifts down, and Update does both. When an element's comparison key
 * changes while it is queued, Update must be called before the next Insert or DeleteMin, or the
 * heap order is broken.
 */
using System;
using System.Collections.Generic;

namespace MyGeometry
{
    /// <summary>An element of a PriorityQueue, which keeps the element's heap position in PQIndex.</summary>
    public interface PriorityQueueElement : IComparable<PriorityQueueElement>
    {
        int PQIndex { get; set; }
    }

    /// <summary>A binary min-heap by CompareTo; Update restores the order after an element's key changed.</summary>
    public class PriorityQueue
    {
        private List<PriorityQueueElement> heap;

        public PriorityQueue() { heap = new List<PriorityQueueElement>(); }
        public PriorityQueue(int capacity) { heap = new List<PriorityQueueElement>(capacity); }

        public bool IsEmpty() { return heap.Count == 0; }

        public void Insert(PriorityQueueElement e)
        {
            heap.Add(e);
            e.PQIndex = heap.Count - 1;
            Up(heap.Count - 1);
        }

        public PriorityQueueElement DeleteMin()
        {
            if (heap.Count == 0) return null;
            PriorityQueueElement min = heap[0];
            // The last element is moved into the root so the removal happens at the end of the
            // list. The removed minimum gets PQIndex -1, so a later Update ignores it.
            Swap(0, heap.Count - 1);
            heap.RemoveAt(heap.Count - 1);
            min.PQIndex = -1;
            if (heap.Count > 0) Down(0);
            return min;
        }

        public void Update(PriorityQueueElement e)
        {
            int i = e.PQIndex;
            // Update returns without effect for an element that is not in this queue: its index is
            // negative or out of range, or its slot holds another element.
            if (i < 0 || i >= heap.Count || heap[i] != e) return;
            Up(i);
            // Up may have moved e, so Down starts from its new PQIndex rather than i. At most one
            // of the two calls moves it.
            Down(e.PQIndex);
        }

        private void Swap(int i, int j)
        {
            PriorityQueueElement t = heap[i];
            heap[i] = heap[j];
            heap[j] = t;
            heap[i].PQIndex = i;
            heap[j].PQIndex = j;
        }

        private void Up(int i)
        {
            while (i > 0)
            {
                int p = (i - 1) / 2;
                // A tie ends the climb, so equal keys are never swapped upward.
                if (heap[i].CompareTo(heap[p]) >= 0) break;
                Swap(i, p);
                i = p;
            }
        }

        private void Down(int i)
        {
            while (true)
            {
                int l = 2 * i + 1, r = l + 1, m = i;
                if (l < heap.Count && heap[l].CompareTo(heap[m]) < 0) m = l;
                if (r < heap.Count && heap[r].CompareTo(heap[m]) < 0) m = r;
                if (m == i) break;
                Swap(i, m);
                i = m;
            }
        }
    }
}
