/*
 * Counts active workers against a fixed maximum and guards the count with a private lock. Callers
 * check MaxThreadsReached before calling Increase, and call Decrease when a worker ends.
 */
using System;

namespace FenriZa.Device.Comms
{
    public class ThreadManager
    {
        private readonly int m_MaxThreads;
        private int m_CurrentThreads = 0;
        private readonly object m_Lock = new object();
        public ThreadManager(int maxThreads)
        {
            m_MaxThreads = maxThreads;
        }

        public bool MaxThreadsReached
        {
            get
            {
                lock (m_Lock)
                {
                    // This is an equality test: with a maximum of 3, it is true only when exactly
                    // 3 are counted.
                    return m_MaxThreads - m_CurrentThreads == 0;
                }
            }
        }

        public void Increase()
        {
            lock (m_Lock)
            {
                m_CurrentThreads += 1;
                if (m_CurrentThreads > m_MaxThreads)
                {
                    throw new InvalidOperationException("Current threads cannot be bigger than Max threads");
                }
            }
        }

        public void Decrease()
        {
            lock (m_Lock)
            {
                // The count never goes below zero; an extra Decrease at 0 leaves it at 0.
                m_CurrentThreads -= 1;
                if (m_CurrentThreads < 0)
                {
                    m_CurrentThreads = 0;
                }
            }
        }
    }
}
