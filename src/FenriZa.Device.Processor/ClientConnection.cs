/*
 * Tracks the host, port and connection state of one client connection, and throttles its
 * connect-failure logging. The error count is cleared by Reset, and also whenever IsConnecting is
 * set to false.
 */
using log4net;
using System;
using System.Reflection;
using System.Threading;
using Solnotec.Core.Communication.Interfaces;

namespace FenriZa.Device.Processor
{
    public class ClientConnection : IClientConnection
    {
        private static readonly ILog s_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool m_IsConnecting;
        private int m_ErrorCount = 0;

        public void Reset()
        {
            HostName = String.Empty;
            Port = 0;
            m_ErrorCount = 0;
        }

        /// <summary>
        /// Logs the first ten failures (count 0 to 9) and, on the eleventh, a final notice that
        /// logging stops. Later calls are silent. Every call pauses the caller for 250 ms, so
        /// repeated failures retry at most about four times a second.
        /// </summary>
        public void ErrorConnecting()
        {
            if (m_ErrorCount < 10)
            {
                s_Log.ErrorFormat("Error connecting to [{0}] on port [{1}].", HostName, Port);
            }
            else if (m_ErrorCount == 10)
            {
                s_Log.ErrorFormat("Error connecting to [{0}] on port [{1}]. Stopping error connecting logging.", HostName, Port);
            }

            m_ErrorCount++;
            Thread.Sleep(250);
        }

        public bool HasError { get; set; }
        public string HostName { get; set; }
        public bool IsConnecting
        {
            get
            {
                return m_IsConnecting;
            }
            // Whoever sets this to false ends a connect attempt, and the failure-log allowance is
            // restored for the next one.
            set
            {
                m_IsConnecting = value;
                if (!m_IsConnecting)
                {
                    m_ErrorCount = 0;
                }
            }
        }
        public int Port { get; set; }
    }

}
