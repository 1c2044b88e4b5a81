using System.Collections;
using System.Collections.Generic;

namespace TaldaRio
{
    /// <summary>
    /// A queue that keeps only the last Size items: enqueuing beyond Size drops the oldest.
    /// Enumerates from the oldest to the newest.
    /// </summary>
    public class FixedSizedQueue<T> : IEnumerable<T>
    {
        private readonly Queue<T> queue = new Queue<T>();

        public int Size { get; private set; }

        public FixedSizedQueue(int size)
        {
            Size = size;
        }

        public int Count
        {
            get { return queue.Count; }
        }

        public void Enqueue(T item)
        {
            queue.Enqueue(item);
            while (queue.Count > Size)
            {
                queue.Dequeue();
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
