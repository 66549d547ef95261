/*
 * Runs one background worker thread that drains a lock-guarded queue of DeviceEndPointMessage
 * items in FIFO order and passes each one to the overridable Process hook. Callers Start the
 * thread, Add messages from any thread, and Stop or Dispose to end it. An AutoResetEvent wakes the
 * worker when a message arrives or when shutdown is requested.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Common
{
    public abstract class DeviceEndPointMessageThread : IDisposable
    {
        protected static readonly ILog s_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Queue<DeviceEndPointMessage> m_Queue = new Queue<DeviceEndPointMessage>();
        private readonly object m_Lock = new object();
        /// <summary>
        /// Auto-reset, so each Set releases one wait; the worker re-checks the queue after every
        /// wake, so several Adds merged into one signal are still all drained.
        /// </summary>
        private AutoResetEvent m_WaitEvent = new AutoResetEvent(false);

        private Thread m_Thread;
        protected bool m_IsRunning = false;
        protected Action m_UpdateLastConnected;

        protected DeviceEndPointMessageThread()
            : base()
        {
        }

        ~DeviceEndPointMessageThread()
        {
            Dispose(false);
        }

        public void Start()
        {
            // Stops a second thread from starting; once Stop clears m_Thread, Start can create a
            // new one.
            if (m_Thread == null)
            {
                m_IsRunning = true;
                m_Thread = new Thread(Run);
                m_Thread.IsBackground = true;
                m_Thread.Start();
            }
        }

        public void Add(DeviceEndPointMessage deviceEndPointMessage)
        {
            if (deviceEndPointMessage == null)
            {
                throw new ArgumentNullException("deviceEndPointMessage");
            }

            lock (m_Lock)
            {
                m_Queue.Enqueue(deviceEndPointMessage);
            }
            // Set outside the lock; a signal sent before the worker waits stays set, so the new
            // message is not missed.
            m_WaitEvent.Set();

        }

        public void Stop()
        {
            if (m_IsRunning == true)
            {
                m_IsRunning = false;
                m_WaitEvent.Set();
                // Join blocks until Run returns, which can mean waiting for the current Process
                // call; messages still in the queue are left unprocessed.
                m_Thread.Join();
                m_Thread = null;
            }
        }

        protected virtual void Process(DeviceEndPointMessage deviceEndPointMessage)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
                m_WaitEvent.Close();
                m_WaitEvent = null;
            }
        }

        private void Run()
        {
            try
            {
                while (m_IsRunning == true)
                {
                    DeviceEndPointMessage deviceEndPointMessage = null;

                    lock (m_Lock)
                    {
                        if (m_Queue.Count > 0)
                        {
                            deviceEndPointMessage = m_Queue.Dequeue();
                        }
                    }
                    if (deviceEndPointMessage != null)
                    {
                        try
                        {
                            Process(deviceEndPointMessage);
                        }
                        catch (Exception e)
                        {
                            // A failure in one message is logged, and the loop moves on to the
                            // next.
                            s_Log.Fatal("Processing message", e);
                        }
                    }
                    else
                    {
                        // The queue was empty when checked, so sleep until Add or Stop signals.
                        m_WaitEvent.WaitOne();
                    }
                }
            }
            catch (Exception e)
            {
                s_Log.Fatal("Thread run", e);
            }
        }
    }
}
