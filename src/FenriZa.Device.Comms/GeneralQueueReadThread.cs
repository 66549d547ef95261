/*
 * Answers each read request with the oldest string waiting in a response queue, or with an empty
 * string when nothing is waiting. The queue and its lock object come from the owner, and the owner
 * shares them with another thread that fills the queue, so every access must lock that same
 * object. After taking a response, the thread calls the last-connected callback and replies to the
 * request's return device as a non-error message.
 */
using FenriZa.Client.Messages;
using FenriZa.Device.Common;
using System;
using System.Collections.Generic;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Comms
{
    public class GeneralQueueReadThread : DeviceEndPointMessageThread
    {
        private readonly object m_ResponseQueueLock;
        private readonly IClientCommunicator m_ClientCommunicator;
        private readonly string m_DeviceId;
        private readonly Queue<string> m_ResponseQueue;

        public GeneralQueueReadThread(IClientCommunicator clientCommunicator, Action updateLastConnected, Queue<string> responseQueue, object responseQueueLock, string deviceId)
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

            // A null message returns after the base handling, and no reply is sent.
            if (deviceEndPointMessage == null)
            {
                return;
            }

            SendResult(deviceEndPointMessage);
        }

        private void SendResult(DeviceEndPointMessage deviceEndPointMessage)
        {
            var message = string.Empty;
            // Only the dequeue runs under the lock, so the reply is sent without holding it. An
            // empty queue leaves message as the empty string, and that empty string is what the
            // reply carries.
            lock (m_ResponseQueueLock)
            {
                if (m_ResponseQueue.Count > 0)
                {
                    message = m_ResponseQueue.Dequeue();
                }
            }
            m_UpdateLastConnected();
            SendMessages.SendDeviceEndPointMessage(m_ClientCommunicator, m_DeviceId, message, deviceEndPointMessage.ReturnDeviceId, false);
        }
    }
}
