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
            lock (SyncRoot)
            {
                base.Enqueue(obj);
                _event.Set();
            }
        }

        /// <summary>
        /// Blocks while the queue is empty. The signal stays set while items remain, so each
        /// waiting consumer wakes for one, and a consumer that finds the queue emptied by another
        /// waits again.
        /// </summary>
        public override object Dequeue()
        {
            while (true)
            {
                lock (SyncRoot)
                {
                    if (this.Count > 0)
                    {
                        object obj = base.Dequeue();
                        if (this.Count > 0)
                            _event.Set();
                        else
                            _event.Reset();
                        return obj;
                    }
                }
                _event.WaitOne();
            }
        }
    }
}
