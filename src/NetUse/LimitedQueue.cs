using System.Collections.Generic;

namespace NetUse
{
    /// <summary>
    /// A queue that holds at most its capacity; an Enqueue past it drops the oldest entry.
    /// </summary>
    public class LimitedQueue<T> : Queue<T>
    {
        public int Limit { get; }

        public LimitedQueue(int limit) : base(limit)
        {
            Limit = limit;
        }

        public new void Enqueue(T item)
        {
            while (Count >= Limit)
                Dequeue();
            base.Enqueue(item);
        }
    }
}
