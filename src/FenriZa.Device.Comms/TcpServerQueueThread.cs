/*
 * Runs a TCP listener for a device, writes queued messages to the most recently accepted client
 * and collects whatever that client sends into a shared response queue. Initialise restarts the
 * listener on the message's port. Each accepted client replaces m_Client and gets its own
 * pool-thread reader, which stops once another client takes over, the connection closes or the
 * thread stops running. Sends decode the Base64 message body and write the raw bytes. Received
 * data is Base64 encoded in chunks of up to 1024 bytes before being enqueued for the read thread
 * to hand out.
 */
using FenriZa.Client.Messages;
using FenriZa.Device.Common;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Comms
{
    public class TcpServerQueueThread : DeviceEndPointMessageThread
    {
        private TcpListener m_TcpListener;
        private TcpClient m_Client;
        private readonly object m_ResponseQueueLock;
        private readonly IClientCommunicator m_ClientCommunicator;
        private readonly string m_DeviceId;
        private readonly Queue<string> m_ResponseQueue;

        /// <summary>
        /// Set to true only when the last Initialise left a listener running. The manager checks it
        /// before every Add.
        /// </summary>
        public bool Initialised { get; internal set; }

        public TcpServerQueueThread(IClientCommunicator clientCommunicator,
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

        public void Initialise(DeviceEndPointMessage deviceEndPointMessage)
        {
            if (deviceEndPointMessage == null)
            {
                throw new ArgumentNullException(nameof(deviceEndPointMessage));
            }

            // Stopping first closes any earlier client and listener, so the port can be bound
            // again.
            StopTcpServer();
            StartTcpServer(deviceEndPointMessage);
            // StartTcpServer sets the listener to null on failure. A failed start therefore leaves
            // Initialised false, and the manager's next Add tries again.
            Initialised = m_TcpListener != null;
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
                case "TCPSERVERQUEUESEND":
                    SendMessage(deviceEndPointMessage);
                    break;
                default:
                    s_Log.ErrorFormat("Unknown device end point type: [{0}]", deviceEndPointMessage.DeviceEndPointType);
                    break;
            }
        }

        /// <summary>
        /// Cleanup runs only when disposing is true, so a call with false does nothing here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopTcpServer();
                base.Dispose(disposing);
            }
        }

        private void SendMessage(DeviceEndPointMessage deviceEndPointMessage)
        {
            try
            {
                var returnMessage = string.Empty;
                // A blank Message writes nothing and is answered with an empty, non-error reply.
                if (!string.IsNullOrWhiteSpace(deviceEndPointMessage.Message))
                {
                    if (m_Client != null)
                    {
                        // The Message must be Base64; a bad string throws FormatException, which
                        // is answered with an error reply.
                        var messageBytes = Convert.FromBase64String(deviceEndPointMessage.Message);
                        s_Log.Info(System.Text.Encoding.Default.GetString(messageBytes));
                        var stream = m_Client.GetStream();
                        stream.Write(messageBytes, 0, messageBytes.Length);
                    }
                    else
                    {
                        returnMessage = "No client connected to the TCP server";
                        s_Log.Error("No client connected to the TCP server");
                    }
                }
                m_UpdateLastConnected();
                // The error flag comes from returnMessage: empty means success, and the no-client
                // text marks an error.
                SendMessages.SendDeviceEndPointMessage(m_ClientCommunicator, m_DeviceId, returnMessage, deviceEndPointMessage.ReturnDeviceId, !string.IsNullOrEmpty(returnMessage));
            }
            catch (Exception er)
            {
                s_Log.Fatal("Sending tcp server queue message", er);
                m_UpdateLastConnected();
                SendMessages.SendDeviceEndPointMessage(m_ClientCommunicator, m_DeviceId, @"Sending tcp server queue send message: " + er.Message, deviceEndPointMessage.ReturnDeviceId, true);
            }
        }

        private void ReadData(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                // Checking against m_Client ends this loop once a newer client is accepted or the
                // current one is cleared.
                while (m_IsRunning && client == m_Client)
                {
                    // Each pass reads at most 1024 bytes, and passes are about 100 ms apart. For
                    // example, 3000 waiting bytes take at least three passes and become separate
                    // queue entries, such as 1024, 1024 and 952 bytes.
                    if (client.Available > 0)
                    {
                        var bytes = new byte[1024];
                        var bytesRead = stream.Read(bytes, 0, bytes.Length);
                        var messageString = Convert.ToBase64String(bytes, 0, bytesRead);
                        s_Log.Info(System.Text.Encoding.UTF8.GetString(bytes, 0, bytesRead));
                        lock (m_ResponseQueueLock)
                        {
                            m_ResponseQueue.Enqueue(messageString);
                        }
                    }
                    else if (client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0)
                    {
                        // A socket that polls readable with no bytes available means the peer has
                        // closed. CompareExchange clears m_Client only if it still holds this
                        // client, so a newer connection is not dropped.
                        Interlocked.CompareExchange(ref m_Client, null, client);
                        client.Close();
                    }
                    Thread.Sleep(100);
                }
            }
            catch (Exception er)
            {
                s_Log.Fatal("Reading Data", er);
            }
        }

        private void StartTcpServer(DeviceEndPointMessage deviceEndPointMessage)
        {
            try
            {
                m_TcpListener = new TcpListener(IPAddress.Any, deviceEndPointMessage.Port);
                m_TcpListener.Start();
                m_TcpListener.BeginAcceptTcpClient(DoAcceptTcpClientCallback, m_TcpListener);
                // Initialise returns no sooner than one second after the listener starts
                // accepting.
                Thread.Sleep(1000);
            }
            catch (Exception er)
            {
                s_Log.Fatal("Starting TcpServer", er);
                m_TcpListener = null;
            }
        }

        private void DoAcceptTcpClientCallback(IAsyncResult ar)
        {
            var listener = (TcpListener)ar.AsyncState;
            TcpClient client;
            try
            {
                client = listener.EndAcceptTcpClient(ar);
                m_Client = client;
                // Accepting again right away lets a later connection replace the current client.
                listener.BeginAcceptTcpClient(DoAcceptTcpClientCallback, listener);
            }
            catch (Exception er)
            {
                // Once the listener is stopped, the pending accept completes with an exception. It
                // is logged here, and no further accept is started.
                s_Log.Fatal("Accepting tcp client", er);
                return;
            }
            // The reader is queued outside the try, so it runs only for a client that was accepted
            // successfully.
            ThreadPool.QueueUserWorkItem(o=> ReadData(client));
        }

        private void StopTcpServer()
        {
            // The client is closed before the listener. Its reader loop then ends on its next
            // pass, because m_Client no longer matches it.
            if (m_Client != null)
            {
                m_Client.Close();
                m_Client.Dispose();
                m_Client = null;
            }

            if (m_TcpListener != null)
            {
                m_TcpListener.Stop();
                m_TcpListener = null;
            }
        }
    }
}
