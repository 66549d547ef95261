/*
 * Sends one message over a new TCP connection and relays the reply to the message's return device.
 * The message text is written as UTF-8. The reply is then read in 4096-byte chunks until the
 * socket reports no more data waiting, and the collected bytes are decoded as UTF-8. A non-empty
 * reply is forwarded as a normal message; failures, including timeouts set from the message's
 * Timeout, are logged and answered with an error reply.
 */
using FenriZa.Client.Messages;
using log4net;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Comms
{
    public static class TcpHelper
    {
        private static readonly ILog s_Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void SendMessage(IClientCommunicator clientCommunicator, DeviceEndPointMessage deviceEndPointMessage, Action updateLastConnected, string deviceId)
        {
            if (clientCommunicator == null)
            {
                throw new ArgumentNullException(nameof(clientCommunicator));
            }

            if (deviceEndPointMessage == null)
            {
                throw new ArgumentNullException(nameof(deviceEndPointMessage));
            }

            if (updateLastConnected == null)
            {
                throw new ArgumentNullException(nameof(updateLastConnected));
            }

            try
            {
                // The constructor resolves the address and connects, so a failed connection throws
                // here and goes to the catch.
                using (var client = new TcpClient(deviceEndPointMessage.Address, deviceEndPointMessage.Port))
                {
                    client.SendTimeout = deviceEndPointMessage.Timeout;
                    client.ReceiveTimeout = deviceEndPointMessage.Timeout;
                    using (var stream = client.GetStream())
                    {
                        // send
                        var data = Encoding.UTF8.GetBytes(deviceEndPointMessage.Message);
                        var resultBytes = new Byte[4096];
                        stream.Write(data, 0, data.Length);

                        // listen for the response
                        var response = new MemoryStream();
                        // The first Read blocks until data arrives, the receive timeout passes or
                        // the peer closes. Later reads happen only while DataAvailable is true, so
                        // the loop collects just the data already received when it finds no bytes
                        // waiting.
                        do
                        {
                            var readLength = stream.Read(resultBytes, 0, resultBytes.Length);
                            response.Write(resultBytes, 0, readLength);
                        }
                        while (stream.DataAvailable);
                        var result = Encoding.UTF8.GetString(response.ToArray());
                        // An empty reply, as when the peer closes without sending anything, leads
                        // to no callback and no reply.
                        if (!string.IsNullOrEmpty(result))
                        {
                            updateLastConnected();
                            SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId, result, deviceEndPointMessage.ReturnDeviceId, false);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                s_Log.Fatal("Sending tcp message", er);
                updateLastConnected();
                SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId, @"Sending tcp message: " + er.Message, deviceEndPointMessage.ReturnDeviceId, true);
            }
        }
    }
}
