/*
 * Pairs a send thread and a read thread around one response queue, so HTTP queue sends and the
 * later reads of their results are handled separately. Add routes each message by its trimmed,
 * upper-cased end-point type. HTTPCLIENTQUEUESEND goes to the sender, whose results are enqueued,
 * and HTTPCLIENTQUEUEREAD goes to the reader, which dequeues one result per request. Start, Stop
 * and Dispose act on both threads, sender first; Dispose stops them before disposing them and
 * clears the references.
 */
using log4net;
using System;
using System.Collections.Generic;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Comms
{
    public class HttpClientQueueThreadManager : IDisposable
    {
        private static readonly ILog s_Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private HttpClientQueueSendThread m_HttpClientQueueSendThread;
        private GeneralQueueReadThread m_GeneralQueueReadThread;
        private bool disposedValue = false;
        /// <summary>
        /// The queue is created here and handed by reference to both threads. Every access to it
        /// must hold m_ReponseQueueLock.
        /// </summary>
        private readonly Queue<string> m_ResponseQueue = new Queue<string>();
        private readonly object m_ReponseQueueLock = new object();

        public HttpClientQueueThreadManager(IClientCommunicator clientCommunicator, Action updateLastConnected, string deviceId)
        {
            // The null checks sit inline, so the send thread is never built with missing
            // arguments. The read thread reuses the values already checked here.
            m_HttpClientQueueSendThread = new HttpClientQueueSendThread(clientCommunicator ?? throw new ArgumentNullException(nameof(clientCommunicator)),
                updateLastConnected ?? throw new ArgumentNullException(nameof(updateLastConnected)), m_ResponseQueue, m_ReponseQueueLock, deviceId);
            m_GeneralQueueReadThread = new GeneralQueueReadThread(clientCommunicator, updateLastConnected, m_ResponseQueue, m_ReponseQueueLock, deviceId);
        }

        /// <summary>
        /// The finalizer passes false, so it only marks the object disposed and touches neither
        /// thread.
        /// </summary>
        ~HttpClientQueueThreadManager()
        {
            Dispose(false);
        }

        public void Start()
        {
            // These null checks matter after Dispose, which sets both thread fields to null.
            if (m_HttpClientQueueSendThread != null)
            {
                m_HttpClientQueueSendThread.Start();
            }

            if (m_GeneralQueueReadThread != null)
            {
                m_GeneralQueueReadThread.Start();
            }
        }

        public void Stop()
        {
            if (m_HttpClientQueueSendThread != null)
            {
                m_HttpClientQueueSendThread.Stop();
            }

            if (m_GeneralQueueReadThread != null)
            {
                m_GeneralQueueReadThread.Stop();
            }
        }

        public void Add(DeviceEndPointMessage deviceEndPointMessage)
        {
            if (deviceEndPointMessage == null)
            {
                throw new ArgumentNullException(nameof(deviceEndPointMessage));
            }

            // Matching ignores case and surrounding spaces; for example, " HttpClientQueueSend "
            // matches HTTPCLIENTQUEUESEND. Types that match neither case are logged and dropped.
            switch (deviceEndPointMessage.DeviceEndPointType.Trim().ToUpperInvariant())
            {
                case "HTTPCLIENTQUEUESEND":
                    m_HttpClientQueueSendThread.Add(deviceEndPointMessage);
                    break;
                case "HTTPCLIENTQUEUEREAD":
                    m_GeneralQueueReadThread.Add(deviceEndPointMessage);
                    break;
                default:
                    s_Log.ErrorFormat("Unknown device end point type: [{0}]", deviceEndPointMessage.DeviceEndPointType);
                    break;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Both threads are stopped before either one is disposed.
                    Stop();

                    if (m_GeneralQueueReadThread != null)
                    {
                        m_GeneralQueueReadThread.Dispose();
                        m_GeneralQueueReadThread = null;
                    }
                    if (m_HttpClientQueueSendThread != null)
                    {
                        m_HttpClientQueueSendThread.Dispose();
                        m_HttpClientQueueSendThread = null;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
