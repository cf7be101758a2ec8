using System.Collections.Generic;
using System.Threading;

namespace Client.Communication.Sockets
{
    /// <summary>
    /// Queue shared by a producer and a consumer thread. Enqueue and Signal wake a consumer
    /// waiting in Wait.
    /// </summary>
    public class SynchQueue<T>
    {
        private readonly Queue<T> queue = new Queue<T>();
        private readonly AutoResetEvent signal = new AutoResetEvent(false);

        public void Enqueue(T item)
        {
            lock (queue)
            {
                queue.Enqueue(item);
            }
            signal.Set();
        }

        public bool Dequeue(out T item)
        {
            lock (queue)
            {
                return queue.TryDequeue(out item);
            }
        }

        /// <summary>
        /// False when the time ran out without a signal.
        /// </summary>
        public bool Wait(int milliseconds)
        {
            return signal.WaitOne(milliseconds);
        }

        public void Signal()
        {
            signal.Set();
        }

        public void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }
    }
}
