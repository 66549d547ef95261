/*
 * Posts one queued message over HTTP and reports the outcome to the message's return device. The
 * message body arrives Base64 encoded and is decoded to UTF-8 text before it is posted to
 * Address:Port. On success the response body is returned to the caller and an empty, non-error
 * acknowledgement is sent. On any failure the exception is logged, an error reply carrying its
 * message is sent, and null is returned.
 */
using FenriZa.Client.Messages;
using log4net;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Comms
{
    public static class HttpClientQueueSendHelper
    {
        private static readonly ILog s_Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static async Task<string> SendMessageAsync(IClientCommunicator clientCommunicator, DeviceEndPointMessage deviceEndPointMessage, Action updateLastConnected, string deviceId)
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

            string returnValue = null;

            try
            {
                using (var client = new HttpClient())
                {
                    // Text that is not valid Base64 throws FormatException here. That lands in the
                    // catch, which sends an error reply and leaves the result null.
                    var data = Encoding.UTF8.GetString(Convert.FromBase64String(deviceEndPointMessage.Message));
                    s_Log.Info(data);
                    var result = await client.PostAsync($"{deviceEndPointMessage.Address}:{deviceEndPointMessage.Port}", new StringContent(data));
                    // Statuses outside the success range throw here, so the body is read only for
                    // successful responses.
                    result.EnsureSuccessStatusCode();
                    returnValue = await result.Content.ReadAsStringAsync();
                    updateLastConnected();
                    // The acknowledgement carries an empty string; the response body goes back
                    // through the return value, not through this reply.
                    SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId, string.Empty, deviceEndPointMessage.ReturnDeviceId, false);
                }
            }
            catch (Exception er)
            {
                s_Log.Fatal("Sending http client queue message", er);
                updateLastConnected();
                SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId, @"Sending http client queue send message: " + er.Message, deviceEndPointMessage.ReturnDeviceId, true);
            }
            return returnValue;
        }
    }
}
