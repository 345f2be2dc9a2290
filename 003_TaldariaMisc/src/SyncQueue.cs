using System.Collections.Generic;
using System.Threading;
using System.Collections;


namespace Taldaria.Misc
{
    /// <summary>
    /// 一个同步队列
    /// </summary>
    public class SyncQueue : Queue
    {
        private AutoResetEvent _event;

        public SyncQueue()
        {
            _event = new AutoResetEvent(false);
        }

        public override void Enqueue(object obj)
        {
            base.Enqueue(obj);
            _event.Set();
        }

        /// <summary>
        /// Blocks only when the queue is empty at the call; after each take the signal is cleared,
        /// so the next empty-queue call waits for a fresh Enqueue.
        /// </summary>
        public override object Dequeue()
        {
            if (this.Count == 0)
            {
                _event.WaitOne();
            }

            object obj = base.Dequeue();
            _event.Reset();
            return obj;
        }
    }
}
