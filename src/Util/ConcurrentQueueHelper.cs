using System.Collections.Concurrent;

namespace PRIROLOR.Util
{
    /// <summary>
    /// A bounded first-in first-out queue. The entries are held by the type, so every instance for
    /// one element type shares them and the static Clear empties that shared queue.
    /// </summary>
    public class ConcurrentQueueHelper<T>
    {
        private static readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();
        private readonly int capacity;

        public ConcurrentQueueHelper(int capacity)
        {
            this.capacity = capacity;
        }

        /// <summary>
        /// Adds at the end; past the capacity the oldest entries are dropped.
        /// </summary>
        public void Append(T item)
        {
            queue.Enqueue(item);
            while (queue.Count > capacity && queue.TryDequeue(out _))
            {
            }
        }

        public T GetFirstOrDefault()
        {
            return queue.TryPeek(out T item) ? item : default(T);
        }

        public T DequeueFirstOrDefault()
        {
            return queue.TryDequeue(out T item) ? item : default(T);
        }

        public static void Clear()
        {
            while (queue.TryDequeue(out _))
            {
            }
        }
    }
}
