/*
 * Blocking queue of WavPack copies between a writer and a reader thread. Put stores a copy, so
 * callers may reuse their pack.
 */
using System.Collections.Generic;
using System.Threading;

namespace TestVoiceNET
{
    class WavPackQueue : Queue<WavPack>
    {
        /// <summary>
        /// Auto-reset and initially signalled, so it works as a lock around the queue.
        /// </summary>
        private EventWaitHandle m_Lock = new EventWaitHandle(true, EventResetMode.AutoReset);
        /// <summary>
        /// Signalled exactly while the queue holds items. Read blocks on it, and it is reset when
        /// the last item leaves.
        /// </summary>
        private EventWaitHandle m_hExist = new EventWaitHandle(false, EventResetMode.ManualReset);

        public void Put(WavPack aPack)
        {
            m_Lock.WaitOne();
            Enqueue(new WavPack(aPack));
            if (Count == 1) m_hExist.Set();
            m_Lock.Set();
        }

        public void Read(out WavPack aPack)
        {
            m_hExist.WaitOne();
            m_Lock.WaitOne();
            aPack = Dequeue();
            if (Count == 0) m_hExist.Reset();
            m_Lock.Set();
        }
    }
}
