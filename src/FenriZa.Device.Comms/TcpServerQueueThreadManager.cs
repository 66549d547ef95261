/*
 * Couples a TCP server thread with a read thread through one response queue, so data sent by a
 * connected TCP client can be collected and later fetched by read requests. The first Add, and any
 * Add after a failed start, initialises the server on that message's port before routing the
 * message. TCPSERVERQUEUESEND messages go to the server thread to be written to the client.
 * TCPSERVERQUEUEREAD messages go to the read thread, which replies with the oldest queued chunk.
 * Start, Stop and Dispose act on both threads.
 */
using log4net;
using System;
using System.Collections.Generic;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Comms
{
    public class TcpServerQueueThreadManager : IDisposable
    {
        private static readonly ILog s_Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private TcpServerQueueThread m_TcpServerQueueThread;
        private GeneralQueueReadThread m_GeneralQueueReadThread;
        private bool m_DisposedValue = false;
        /// <summary>
        /// The server thread's reader fills this queue and the read thread drains it, both while
        /// locking m_ReponseQueueLock.
        /// </summary>
        private readonly Queue<string> m_ResponseQueue = new Queue<string>();
        private readonly object m_ReponseQueueLock = new object();

        public TcpServerQueueThreadManager(IClientCommunicator clientCommunicator, Action updateLastConnected, string deviceId)
        {
            // The arguments are checked inline when the server thread is built, and the read
            // thread reuses the checked values.
            m_TcpServerQueueThread = new TcpServerQueueThread(clientCommunicator ?? throw new ArgumentNullException(nameof(clientCommunicator)),
                updateLastConnected ?? throw new ArgumentNullException(nameof(updateLastConnected)), m_ResponseQueue, m_ReponseQueueLock, deviceId);
            m_GeneralQueueReadThread = new GeneralQueueReadThread(clientCommunicator, updateLastConnected, m_ResponseQueue, m_ReponseQueueLock, deviceId);
        }

        /// <summary>
        /// The finalizer only marks the object disposed; the threads are released only through
        /// Dispose().
        /// </summary>
        ~TcpServerQueueThreadManager()
        {
            Dispose(false);
        }

        public void Start()
        {
            if (m_TcpServerQueueThread != null)
            {
                m_TcpServerQueueThread.Start();
            }

            if (m_GeneralQueueReadThread != null)
            {
                m_GeneralQueueReadThread.Start();
            }
        }

        public void Stop()
        {
            if (m_TcpServerQueueThread != null)
            {
                m_TcpServerQueueThread.Stop();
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

            // Initialisation uses whichever message arrives first, read or send, so its Port
            // decides the listening port. The ports of later messages are ignored unless a start
            // has failed.
            if (!m_TcpServerQueueThread.Initialised)
            {
                m_TcpServerQueueThread.Initialise(deviceEndPointMessage);
            }

            // Matching ignores case and surrounding spaces. Types that match neither case are
            // logged and dropped, even after they have triggered initialisation.
            switch (deviceEndPointMessage.DeviceEndPointType.Trim().ToUpperInvariant())
            {
                case "TCPSERVERQUEUESEND":
                    m_TcpServerQueueThread.Add(deviceEndPointMessage);
                    break;
                case "TCPSERVERQUEUEREAD":
                    m_GeneralQueueReadThread.Add(deviceEndPointMessage);
                    break;
                default:
                    s_Log.ErrorFormat("Unknown device end point type: [{0}]", deviceEndPointMessage.DeviceEndPointType);
                    break;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_DisposedValue)
            {
                if (disposing)
                {
                    // Both threads are stopped before either is disposed. The server thread's
                    // Dispose also closes its client and listener.
                    Stop();
                    if (m_GeneralQueueReadThread != null)
                    {
                        m_GeneralQueueReadThread.Dispose();
                        m_GeneralQueueReadThread = null;
                    }
                    if (m_TcpServerQueueThread != null)
                    {
                        m_TcpServerQueueThread.Dispose();
                        m_TcpServerQueueThread = null;
                    }
                }

                m_DisposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
