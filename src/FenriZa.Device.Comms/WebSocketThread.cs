/*
 * Handles device end-point messages by text type, using the client communicator, the update
 * callback and the device id set in the constructor. The constructor rejects a null communicator
 * or callback, and the device id may be null. A WebSocket request is passed to WebSocketHelper and
 * waited on, so Process returns only after the reply or error has been sent on.
 */
using System;
using System.Threading.Tasks;
using FenriZa.Device.Common;
using log4net;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Comms
{
    public class WebSocketThread : DeviceEndPointMessageThread
    {
        private readonly IClientCommunicator m_ClientCommunicator;
        private readonly string m_DeviceId;

        public WebSocketThread(IClientCommunicator clientCommunicator, Action updateLastConnected, string deviceId)
        {
            m_ClientCommunicator = clientCommunicator ?? throw new ArgumentNullException("clientCommunicator");
            m_UpdateLastConnected = updateLastConnected ?? throw new ArgumentNullException("updateLastConnected");
            m_DeviceId = deviceId;
        }

        protected override void Process(DeviceEndPointMessage deviceEndPointMessage)
        {
            // The base processing always runs first, including when the message is null.
            base.Process(deviceEndPointMessage);

            if (deviceEndPointMessage != null)
            {
                // Trimming and upper-casing make the match ignore case and surrounding spaces, so
                // " WebSocketResponseRequest" is accepted.
                switch (deviceEndPointMessage.DeviceEndPointType.Trim().ToUpperInvariant())
                {
                    case "WEBSOCKETRESPONSEREQUEST":
                        // Wait blocks this thread until the exchange ends. SendMessageAsync
                        // catches its own exceptions after argument checks and reports them
                        // itself.
                        Task.Run(async () => await WebSocketHelper.SendMessageAsync(m_ClientCommunicator, deviceEndPointMessage, m_UpdateLastConnected, m_DeviceId)).Wait();
                        break;
                    default:
                        s_Log.ErrorFormat("Unknown device end point type: [{0}]", deviceEndPointMessage.DeviceEndPointType);
                        break;
                }
            }
        }
    }
}
