using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using log4net;
using Solnotec.Core.Communication.EventArguments;
using Solnotec.Core.Communication.Interfaces;

namespace Solnotec.Core.Communication.Server
{
    /// <summary>
    /// Class that implements IServerListener
    /// </summary>
    public class ServerListener : IServerListener
    {
        #region Private constants

        /// <summary>
        /// A single logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog s_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The limit is counted in characters of buffered text without an end marker: 10 * 1024 *
        /// 1024 = 10,485,760.
        /// </summary>
        private const int MaxClientDataLength = 10 * 1024 * 1024;

        #endregion

        #region Private members

        /// <summary>
        /// Null means the listener is stopped; AcceptCallback checks it so that it does not request
        /// more connections.
        /// </summary>
        private TcpListener            m_Server;

        #endregion

        #region IServer Members

        /// <summary>
        /// Event raised when a client connection is established
        /// </summary>
        public event EventHandler<ClientConnectedEventArgs>    ClientConnected;

        /// <summary>
        /// Event raised when data is receieved from client
        /// </summary>
        public event EventHandler<ServerDataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Event raised whenever a client connection has been broken
        /// </summary>
        public event EventHandler<LostConnectionEventArgs>     LostConnection;

        /// <summary>
        /// Starts the listener on default port (18181);
        /// </summary>
        public void Start()
        {
            // Calls the overload with 18181, the same port the client uses by default.
            Start(18181);
        }

        /// <summary>
        /// Starts the listener on the supplied port
        /// </summary>
        /// <param name="port">Port number to listen on</param>
        public void Start(
            int port)
        {
            Trace.WriteLine("Starting listener");
            // Paired with the Unindent in Stop.
            Trace.Indent();

            // IPAddress.Any listens on every local interface.
            m_Server          = new TcpListener(IPAddress.Any, port);

            m_Server.Start();
            
            // Only one accept is pending at a time; AcceptCallback requests the next one.
            m_Server.BeginAcceptTcpClient(AcceptCallback, null);
        }

        /// <summary>
        /// Stops listener
        /// </summary>
        public void Stop()
        {
            if(m_Server != null)
            {
                // The field is cleared before the listener is stopped, so the AcceptCallback
                // raised by stopping sees null and does not request another accept.
                TcpListener server = m_Server;
                m_Server = null;
                server.Stop();
            }

            Trace.Unindent();
            Trace.WriteLine("Stopping listener");
        }

        /// <summary>
        /// Sends data to client
        /// </summary>
        /// <param name="data">Data to send to client</param>
        /// <param name="client">Client to send data to</param>
        public void Send(
            string           data,
            ITcpClientWrapper client)
        {
            // A temporary state is made just to carry the client; Send and WriteCallback use only
            // its Client.
            ClientState state = new ClientState {Client = client};
            Send(data, state);
        }

        private void AcceptCallback(
            IAsyncResult ar)
        {
            // Created before the try so that the catch can see whether a client was obtained.
            ClientState state = new ClientState();

            if(m_Server != null)
            {
                try
                {
                    // EndAcceptTcpClient throws if the accept failed; Client then stays null for
                    // the check in the catch.
                    state.Client = new TcpClientWrapper(m_Server.EndAcceptTcpClient(ar));
                    state.Buffer = new byte[4096];
                
                    // The next connection is requested before this client's read is set up, so a
                    // failure with this client does not stop new clients from being accepted.
                    m_Server.BeginAcceptTcpClient(AcceptCallback, null);

                    Stream clientStream = state.Client.GetStream();
                    // The state travels as AsyncState, so each client keeps its own buffer,
                    // decoder and pending text.
                    clientStream.BeginRead(state.Buffer, 0, state.Buffer.Length, ReadCallback, state);

                    // Raise the ClientConnected event
                    ClientConnected?.Invoke(this, new ClientConnectedEventArgs {Client = state.Client});
                }
                catch(Exception ex)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "AcceptCallback : {0}", ex));
                    s_Log.Error("AcceptCallback", ex);
                    // With Client still null the failure came from EndAcceptTcpClient, before the
                    // accept was requested again, so it is requested here to keep the server
                    // accepting.
                    if(m_Server != null && state.Client == null)
                        m_Server.BeginAcceptTcpClient(AcceptCallback, null);
                }
            }
        }

        private void ReadCallback(
            IAsyncResult ar)
        {
            // The state always comes from the BeginRead in AcceptCallback or from this method.
            ClientState state = (ClientState) ar.AsyncState;
            
            try
            {
                if(state.Client != null && state.Client.Connected)
                {
                    Stream stream = state.Client.GetStream();

                    if(stream != null && stream.CanRead)
                    {
                        // A return of 0 is handled below as the client having closed the
                        // connection.
                        int       bytes = stream.EndRead(ar);

                        if(bytes > 0)
                        {
                            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(bytes)];
                            // The array is sized for the worst case, and the decoder carries split
                            // UTF-8 characters over to the next chunk.
                            string data = new string(chars, 0, state.Decoder.GetChars(state.Buffer, 0, bytes, chars, 0));

                            if(!string.IsNullOrEmpty(data))
                            {
                                state.ClientData.Append(data);
                                // The whole buffer is only rescanned when the new chunk contains
                                // an end marker; otherwise data stays just this chunk and the
                                // parse below is skipped.
                                if(data.IndexOf("\u0002", StringComparison.OrdinalIgnoreCase) > -1)
                                    data = state.ClientData.ToString();
                                else if(state.ClientData.Length > MaxClientDataLength)
                                {
                                    s_Log.Error("No end of message received, discarding the data received so far");
                                    state.ClientData.Clear();
                                }

                                // ClientData is cleared because data holds a full copy of it; any
                                // leftover after the last frame is added back below.
                                if(data.IndexOf("\u0001", StringComparison.OrdinalIgnoreCase) > -1 && data.IndexOf("\u0002", StringComparison.OrdinalIgnoreCase) > -1)
                                {
                                    state.ClientData.Clear();

                                    while(data.IndexOf("\u0001", StringComparison.OrdinalIgnoreCase) > -1 && data.IndexOf("\u0002", StringComparison.OrdinalIgnoreCase) > -1)
                                    {
                                        int startCommand = data.IndexOf("\u0001", StringComparison.OrdinalIgnoreCase);
                                        int endCommand   = data.IndexOf("\u0002", StringComparison.OrdinalIgnoreCase);

                                        if(startCommand < endCommand)
                                        {
                                            string command = data.Substring(startCommand + 1, endCommand - startCommand - 1);
                                            if(!string.IsNullOrEmpty(command))
                                                DataReceived?.Invoke(this, new ServerDataReceivedEventArgs { Data = command, Client = state.Client });
                                        }

                                        // Everything up to and including this end marker is
                                        // consumed on each pass, so the loop always ends.
                                        data = data.Substring(endCommand + 1);
                                    }

                                    if(!string.IsNullOrEmpty(data))
                                    {
                                        // With the level set to 1, this line is written at level 2
                                        // and the level goes back to 1.
                                        Trace.IndentLevel = 1;
                                        Trace.Indent();
                                        Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Still to parse: {0}", data));
                                        Trace.Unindent();
                                        state.ClientData.Append(data);
                                    }
                                }
                            }

                            // The next read is started after the parsing because the same Buffer
                            // is reused.
                            stream.BeginRead(state.Buffer, 0, state.Buffer.Length, ReadCallback, state);
                        }
                        else
                        {
                            // A zero-byte read means the client closed; no further read is started
                            // for it.
                            s_Log.Error("Disconnected");
                            OnLostConnection(state);
                        }
                    }
                    else
                    {
                        s_Log.Error("Cannot read, disconnected");
                        OnLostConnection(state);
                    }
                }
                else
                {
                    s_Log.Error("Connecton disconnected");
                    OnLostConnection(state);
                }
            }
            catch(IOException ioex)
            {
                s_Log.Error("ReadCallback - Lost Connection", ioex);
                OnLostConnection(state);
            }
            catch(Exception generalException)
            {
                s_Log.Error("ReadCallback", generalException);
                OnLostConnection(state);
            }
        }

        private void Send(
            string     data,
            ClientState state)
        {
            try
            {
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Sending message: {0}", data));

                byte[] buffer = Encoding.UTF8.GetBytes(String.Format(CultureInfo.InvariantCulture, "\u0001{0}\u0002", data));

                // A null state or client, or a client that is no longer connected, is reported as
                // a lost connection instead of throwing.
                if(state != null && state.Client != null && state.Client.Connected)
                {
                    state.Client.GetStream().BeginWrite(buffer, 0, buffer.Length, WriteCallback, state);
                }
                else
                {
                    Trace.TraceError("Send: Client has disconnected");
                    // The state can be null here, and OnLostConnection then passes a null Client.
                    OnLostConnection(state);
                }
            }
            catch(Exception ex)
            {
                Trace.TraceError("Send: {0}", ex.Message);
                s_Log.Error("Send", ex);
                OnLostConnection(state);
            }
        }

        private void WriteCallback(
            IAsyncResult ar)
        {
            try
            {
                ClientState state = (ClientState) ar.AsyncState;

                // EndWrite is skipped once the client has disconnected; failures are logged and do
                // not raise LostConnection.
                if(state.Client.Connected)
                {
                    Stream stream = state.Client.GetStream();
                    stream.EndWrite(ar);

                    Trace.WriteLine("Message sent");
                }
            }
            catch(Exception ex)
            {
                Trace.TraceError("WriteCallback: {0}", ex.Message);
                s_Log.Error("WriteCallback", ex);
            }
        }

        private void OnLostConnection(
            ClientState state)
        {
            // The null-conditional operator lets a null state be reported with a null Client.
            LostConnection?.Invoke(this, new LostConnectionEventArgs { Client = state?.Client });
        }
        #endregion
    }
}
