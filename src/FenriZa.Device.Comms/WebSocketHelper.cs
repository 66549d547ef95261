/*
 * Sends one text message over a fresh WebSocket connection, collects a single text reply and
 * forwards it through the client communicator. SendMessageAsync connects, sends the message in
 * chunks, then calls ReceiveData until the reply ends. On success or failure it calls
 * updateLastConnected and reports the result, sending the exception text with the final flag set
 * to true when anything throws. A static cancellation token, created from the message timeout,
 * governs connecting, sending and receiving.
 */
using System;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FenriZa.Client.Messages;
using log4net;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Comms
{
    public static class WebSocketHelper
    {
        private const int ReceiveChunkSize = 4096;
        private const int SendChunkSize = 4096;
        /// <summary>
        /// Logger named after the declaring type of the current method.
        /// </summary>
        private static readonly ILog s_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set by SendMessageAsync on each call and read by ReceiveData, so SendMessageAsync must
        /// assign it before ReceiveData runs.
        /// </summary>
        private static CancellationToken s_CancellationToken;
        private static CancellationTokenSource s_CancellationTokenSource;

        public static async Task SendMessageAsync(IClientCommunicator clientCommunicator,
            DeviceEndPointMessage deviceEndPointMessage, Action updateLastConnected, string deviceId)
        {
            if (clientCommunicator == null)
            {
                throw new ArgumentNullException("clientCommunicator");
            }

            if (deviceEndPointMessage == null)
            {
                throw new ArgumentNullException("deviceEndPointMessage");
            }

            if (updateLastConnected == null)
            {
                throw new ArgumentNullException("updateLastConnected");
            }

            try
            {
                using (var ws = new ClientWebSocket())
                {
                    ws.Options.KeepAliveInterval = TimeSpan.FromMilliseconds(deviceEndPointMessage.Timeout);
                    // A timeout of zero or less means the token never cancels; a positive value
                    // cancels connect, send and receive after that many milliseconds.
                    s_CancellationTokenSource = new CancellationTokenSource(deviceEndPointMessage.Timeout > 0 ? deviceEndPointMessage.Timeout : Timeout.Infinite);
                    s_CancellationToken = s_CancellationTokenSource.Token;

                    await ws.ConnectAsync(new Uri(deviceEndPointMessage.Address),
                        s_CancellationToken);

                    // Any exception thrown here falls to the catch below and is reported back as
                    // an error message.
                    if (ws.State != WebSocketState.Open)
                    {
                        throw new Exception("Connection is not open.");
                    }

                    var messageBuffer = Encoding.UTF8.GetBytes(deviceEndPointMessage.Message);
                    // Rounds up so a partial last chunk is counted. For example, 10000 bytes gives
                    // ceil(10000/4096) = 3 chunks; an empty message gives 0, so nothing is sent
                    // before receiving starts.
                    int messagesCount = (int) Math.Ceiling(((double) messageBuffer.Length/SendChunkSize));

                    var stringResult = new StringBuilder();

                    for (int i = 0; i < messagesCount; i++)
                    {
                        int offset = (SendChunkSize*i);
                        int count = SendChunkSize;
                        // Only the final chunk marks the end of the message, so the peer sees one
                        // text message made of several frames.
                        bool lastMessage = ((i + 1) == messagesCount);

                        // For the 10000-byte example, chunk index 2 starts at offset 8192 and is
                        // trimmed to 10000 - 8192 = 1808 bytes.
                        if ((count*(i + 1)) > messageBuffer.Length)
                        {
                            count = messageBuffer.Length - offset;
                        }

                        await ws.SendAsync(new ArraySegment<byte>(messageBuffer, offset, count),
                            WebSocketMessageType.Text, lastMessage, s_CancellationToken);
                    }

                    var buffer = new byte[ReceiveChunkSize];
                    // One decoder is reused across receives so a multi-byte UTF-8 sequence that is
                    // split between two buffers still decodes correctly.
                    var decoder = Encoding.UTF8.GetDecoder();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await ReceiveData(ws, stringResult, buffer, decoder);
                    }
                    while (!result.EndOfMessage);

                    // Also called in the catch block, so it runs whether or not the exchange
                    // succeeds.
                    updateLastConnected();

                    SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId, stringResult.ToString(),
                        deviceEndPointMessage.ReturnDeviceId, false);

                    // If the peer already sent a Close frame, ReceiveData has closed the socket
                    // and this step is skipped.
                    if (ws.State == WebSocketState.Open)
                    {
                        await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty,
                            CancellationToken.None);
                    }
                }
            }
            catch (Exception ex)
            {
                s_Log.Fatal("Sending web socket message", ex);
                updateLastConnected();

                SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId,
                    "Sending web socket message: " + ex.Message, deviceEndPointMessage.ReturnDeviceId, true);
            }
        }

        /// <summary>
        /// Reads one buffer's worth into buffer and appends its decoded text to stringResult. On a
        /// Close frame it completes the close handshake instead of appending anything.
        /// </summary>
        private static async Task<WebSocketReceiveResult> ReceiveData(ClientWebSocket ws, StringBuilder stringResult,
            byte[] buffer, Decoder decoder)
        {
            var result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), s_CancellationToken);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty,
                    CancellationToken.None);
            }
            else
            {
                // Sized for the worst case for this byte count; only the characters the decoder
                // actually produces are turned into the string.
                var chars = new char[Encoding.UTF8.GetMaxCharCount(result.Count)];
                string str = new string(chars, 0, decoder.GetChars(buffer, 0, result.Count, chars, 0));
                stringResult.Append(str);
            }
            return result;
        }
    }
}
