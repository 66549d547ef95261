/*
 * Passes each message whose trimmed, upper-cased type is HTTPRESPONSEREQUEST to
 * HttpHelper.SendMessage, which makes the request and sends the reply; any other type is logged as
 * unknown and dropped.
 */
using FenriZa.Device.Common;
using System;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Comms
{
    public class HttpThread : DeviceEndPointMessageThread
    {
        private readonly IClientCommunicator m_ClientCommunicator;
        private readonly string m_DeviceId;

        public HttpThread(IClientCommunicator clientCommunicator, Action updateLastConnected, string deviceId)
        {
            m_ClientCommunicator = clientCommunicator ?? throw new ArgumentNullException(nameof(clientCommunicator));
            m_UpdateLastConnected = updateLastConnected ?? throw new ArgumentNullException(nameof(updateLastConnected));
            m_DeviceId = deviceId;
        }

        protected override void Process(DeviceEndPointMessage deviceEndPointMessage)
        {
            base.Process(deviceEndPointMessage);

            // A null message returns after the base handling, before its type is read.
            if (deviceEndPointMessage == null)
            {
                return;
            }

            switch (deviceEndPointMessage.DeviceEndPointType.Trim().ToUpperInvariant())
            {
                case "HTTPRESPONSEREQUEST":
                    // HttpHelper catches its own request failures, so those errors reach the
                    // return device as error replies instead of escaping Process.
                    HttpHelper.SendMessage(m_ClientCommunicator, deviceEndPointMessage, m_UpdateLastConnected, m_DeviceId);
                    break;
                default:
                    s_Log.ErrorFormat("Unknown device end point type: [{0}]", deviceEndPointMessage.DeviceEndPointType);
                    break;
            }
        }
    }
}
