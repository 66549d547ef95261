/*
 * Performs one synchronous HTTP request for a device end-point message and relays the response
 * body to the message's return device. The request is a GET that accepts JSON, unless the message
 * has non-blank text; that text is then posted as a UTF-8 JSON body. The message's Timeout governs
 * both the connection and the stream reads. Failures are logged and answered with an error reply.
 */
using FenriZa.Client.Messages;
using log4net;
using System;
using System.IO;
using System.Net;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Comms
{
    public static class HttpHelper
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
                var request = (HttpWebRequest)WebRequest.Create(deviceEndPointMessage.Address);
                request.Method = "GET";
                request.Accept = "application/json";

                // Both properties take milliseconds, so a Timeout of 5000 allows five seconds for
                // the response and five for each stream read or write.
                request.Timeout = deviceEndPointMessage.Timeout;
                request.ReadWriteTimeout = deviceEndPointMessage.Timeout;

                // A null or whitespace-only Message keeps the request a GET with no body.
                if (!string.IsNullOrWhiteSpace(deviceEndPointMessage.Message))
                {
                    request.ContentType = "application/json";
                    request.Method = "POST";

                    var data = System.Text.Encoding.UTF8.GetBytes(deviceEndPointMessage.Message);
                    // ContentLength is the UTF-8 byte count, not the character count; for example,
                    // "é" is one character but two bytes.
                    request.ContentLength = data.Length;

                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // Statuses outside 200–299 that reach this point are only logged. No reply is
                    // sent and the last-connected callback is not called.
                    if ((int)response.StatusCode < 200 || (int)response.StatusCode > 299)
                    {
                        s_Log.Error($"Request failed. Received HTTP {response.StatusCode}");
                    }
                    else
                    {
                        // grab the response
                        using (var responseStream = response.GetResponseStream())
                        {
                            // A null response stream means that neither the callback nor a reply
                            // happens.
                            if (responseStream != null)
                            {
                                using (var reader = new StreamReader(responseStream, System.Text.Encoding.UTF8))
                                {
                                    var returnMessage = reader.ReadToEnd();
                                    updateLastConnected();
                                    SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId, returnMessage, deviceEndPointMessage.ReturnDeviceId, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                s_Log.Fatal("Sending http message", er);
                // The last-connected callback is called on failure as well as on success.
                updateLastConnected();
                SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId, @"Sending http message: " + er.Message, deviceEndPointMessage.ReturnDeviceId, true);
            }
        }
    }
}
