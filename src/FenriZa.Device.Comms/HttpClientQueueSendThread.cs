/*
 * Runs HTTP client queue sends on pool threads, at most three at once, and puts each send's result
 * into a response queue shared with its owner. While three sends are in flight, Process blocks its
 * caller on m_ThreadLock until a finishing send decrements the counter and pulses. Each send
 * awaits HttpClientQueueSendHelper and then enqueues whatever it returned under the shared
 * response lock, including null after a failure.
 */
using FenriZa.Device.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Comms
{
    public class HttpClientQueueSendThread : DeviceEndPointMessageThread
    {
        private readonly object m_ThreadLock = new object();
        /// <summary>
        /// Caps concurrent sends at three. All checks and changes to it happen inside m_ThreadLock,
        /// which the wait/pulse handshake uses.
        /// </summary>
        private readonly ThreadManager m_ThreadManager = new ThreadManager(3);
        private readonly object m_ResponseQueueLock;
        private readonly IClientCommunicator m_ClientCommunicator;
        private readonly string m_DeviceId;
        private readonly Queue<string> m_ResponseQueue;

        public HttpClientQueueSendThread(IClientCommunicator clientCommunicator,
            Action updateLastConnected,
            Queue<string> responseQueue,
            object responseQueueLock,
            string deviceId)
        {
            m_ClientCommunicator = clientCommunicator ?? throw new ArgumentNullException(nameof(clientCommunicator));
            m_UpdateLastConnected = updateLastConnected ?? throw new ArgumentNullException(nameof(updateLastConnected));
            m_ResponseQueue = responseQueue ?? throw new ArgumentNullException(nameof(responseQueue));
            m_ResponseQueueLock = responseQueueLock ?? throw new ArgumentNullException(nameof(responseQueueLock));
            m_DeviceId = deviceId;
        }

        protected override void Process(DeviceEndPointMessage deviceEndPointMessage)
        {
            base.Process(deviceEndPointMessage);

            if (deviceEndPointMessage == null)
            {
                return;
            }

            switch (deviceEndPointMessage.DeviceEndPointType.Trim().ToUpperInvariant())
            {
                case "HTTPCLIENTQUEUESEND":
                    lock (m_ThreadLock)
                    {
                        // The condition is rechecked after each wake-up, so a slot is claimed only
                        // when the count is truly below the cap.
                        while (m_ThreadManager.MaxThreadsReached)
                        {
                            Monitor.Wait(m_ThreadLock);
                        }
                        // The slot is claimed before the work item is queued, so the count already
                        // includes this send when the lock is released.
                        m_ThreadManager.Increase();
                        ThreadPool.QueueUserWorkItem(o=> Run((DeviceEndPointMessage)o), deviceEndPointMessage);
                    }
                    break;
                default:
                    s_Log.ErrorFormat("Unknown device end point type: [{0}]", deviceEndPointMessage.DeviceEndPointType);
                    break;
            }
        }

        private void Run(DeviceEndPointMessage deviceEndPointMessage)
        {
            try
            {
                // Wait blocks the pool thread until the async send and the enqueue finish, so the
                // slot stays held for the whole send.
                Task.Run(async () =>
                {
                    string result = await HttpClientQueueSendHelper.SendMessageAsync(m_ClientCommunicator, deviceEndPointMessage, m_UpdateLastConnected, m_DeviceId);
                    lock (m_ResponseQueueLock)
                    {
                        m_ResponseQueue.Enqueue(result);
                    }
                }).Wait();
            }
            finally
            {
                // This runs even when the send throws, so the slot is released and a blocked
                // Process call is woken.
                lock (m_ThreadLock)
                {
                    m_ThreadManager.Decrease();
                    Monitor.Pulse(m_ThreadLock);
                }
            }
        }
    }
}
