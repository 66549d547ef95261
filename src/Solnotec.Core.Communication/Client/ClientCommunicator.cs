using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Solnotec.Core.Communication.EventArguments;
using Solnotec.Core.Communication.Exceptions;
using Solnotec.Core.Communication.Interfaces;

namespace Solnotec.Core.Communication.Client
{
    /// <summary>
    /// Class that implements IClientCommunicator
    /// </summary>
    public class ClientCommunicator : IClientCommunicator
    {
        #region Private members

        /// <summary>
        /// Start creates a new instance and Stop closes it and sets it to null, so Send only works
        /// between those two calls.
        /// </summary>
        private TcpClient                 m_Client;
        /// <summary>
        /// One 4096-byte receive buffer is reused by every read, which is only safe because each
        /// ReadCallback starts the next read only after it has decoded this one.
        /// </summary>
        private byte[]            m_Buffer           = new byte[4096];
        /// <summary>
        /// Holds received text that does not yet end in a complete frame, carried over from one
        /// read to the next.
        /// </summary>
        private StringBuilder     m_Data             = new StringBuilder();
        /// <summary>
        /// The decoder keeps its state across calls, so a multi-byte UTF-8 character split over two
        /// reads is completed on the second read.
        /// </summary>
        private Decoder           m_Decoder          = Encoding.UTF8.GetDecoder();
        /// <summary>
        /// Read by the connect loop and by the async callbacks on other threads; it tells them that
        /// Stop has been called.
        /// </summary>
        private bool              m_Stopping         = false;

        #endregion

        #region IClientCommunicator Members

        /// <summary>
        /// Event raised whenever data is received from the server
        /// </summary>
        public event EventHandler<ClientDataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Event raised when client connection is lost
        /// </summary>
        public event EventHandler                              LostConnection;

        /// <summary>
        /// Gets or sets the client connection.
        /// </summary>
        /// <value>
        /// The client connection.
        /// </value>
        public IClientConnection ClientConnection { get; set; }

        /// <summary>
        /// Gets or sets the client settings.
        /// </summary>
        /// <value>
        /// The client settings.
        /// </value>
        public IClientSettings ClientSettings { get; set; }

        /// <summary>
        /// Starts the client.
        /// </summary>
        public void Start()
        {
            // Cleared so that a Start after a Stop can connect and read again.
            m_Stopping = false;

            if(ClientConnection != null)
            {
                m_Client = new TcpClient();

                // Load runs before the defaults below, so the stored host and port can fill in
                // values the connection lacks.
                ClientSettings?.Load();

                if(String.IsNullOrWhiteSpace(ClientConnection.HostName))
                {
                    if(ClientSettings != null)
                        ClientConnection.HostName = ClientSettings.HostName;
                    else
                        ClientConnection.HostName = "127.0.0.1";
                }

                if(ClientConnection.Port == 0)
                {
                    if(ClientSettings != null)
                        ClientConnection.Port = ClientSettings.Port;
                    else
                        ClientConnection.Port = 18181;
                }

                ClientConnection.IsConnecting = true;

                // The loop ends once IsConnecting is false, which a successful Connect sets below,
                // or once Stop has set m_Stopping.
                while(ClientConnection.IsConnecting && !m_Stopping)
                {
                    try
                    {
                        m_Client.Connect(ClientConnection.HostName, ClientConnection.Port);

                        ClientConnection.IsConnecting = false;
                    }
                    catch(SocketException)
                    {
                        // The failure is reported to the connection object; the loop then tries
                        // again at once while IsConnecting is still true.
                        ClientConnection.ErrorConnecting();
                    }
                }

                // Reading only starts when the connection reports no error and Stop was not called
                // during the connect.
                if(!ClientConnection.HasError)
                {
                    if(!m_Stopping)
                    {
                        if(ClientSettings != null)
                        {
                            // Saves the endpoint that worked, so the next Load starts from it.
                            ClientSettings.HostName = ClientConnection.HostName;
                            ClientSettings.Port     = ClientConnection.Port;
                            ClientSettings.Save();
                        }
                        
                        NetworkStream stream = m_Client.GetStream();
                        // Starts the read chain; from here on each ReadCallback issues the next
                        // read itself.
                        stream.BeginRead(m_Buffer, 0, m_Buffer.Length, ReadCallback, stream);
                    }
                }
            }
            else
                throw new ClientConnectionException("No client connection has been assigned");
        }

        /// <summary>
        /// Stops the client.
        /// </summary>
        public void Stop()
        {
            // The flag is set before the socket is closed, so the callbacks woken by the close
            // skip their work instead of reporting a lost connection.
            m_Stopping = true;

            if(m_Client != null)
            {
                m_Client.Close();
                m_Client = null;
            }
        }

        /// <summary>
        /// Sends the specified data to server.
        /// </summary>
        /// <param name="data">Data to send to server.</param>
        public void Send(
            string data)
        {
            // After Stop, sends are silently dropped.
            if(!m_Stopping)
            {
                try
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Sending message: {0}", data));

                    byte[] buffer = Encoding.UTF8.GetBytes(String.Format(CultureInfo.InvariantCulture, "\u0001{0}\u0002", data));

                    // If Start has not run, m_Client is null and the exception is caught below, so
                    // the caller gets LostConnection instead of an exception.
                    if(m_Client.Client != null && m_Client.Connected)
                    {
                        NetworkStream stream = m_Client.GetStream();
                        
                        stream.BeginWrite(buffer, 0, buffer.Length, WriteCallback, stream);
                    }
                    else
                    {
                        Trace.TraceError("Send: Server has disconnected");
                        OnLostConnection();
                    }
                }
                catch(Exception exception)
                {
                    Trace.TraceError("Send: {0}", exception.Message);
                    OnLostConnection();
                }
            }
        }

        private void WriteCallback(
            IAsyncResult ar)
        {
            try
            {
                NetworkStream stream = (NetworkStream) ar.AsyncState;
                // After Stop closes the client the stream can no longer read, and EndWrite is then
                // skipped.
                if(stream != null && stream.CanRead)
                {
                    stream.EndWrite(ar);

                    Trace.WriteLine("Message sent");
                }
            }
            catch(Exception exception)
            {
                Trace.TraceError("WriteCallback: {0}", exception.Message);
            }
        }

        private void ReadCallback(
            IAsyncResult ar)
        {
            // Once stopping, the pending read is left unfinished and no further read is started.
            if(!m_Stopping)
            {
                try
                {
                    NetworkStream stream = (NetworkStream) ar.AsyncState;

                    int       bytes = stream.EndRead(ar);

                    // A read of 0 bytes means the server closed the connection, so the read chain
                    // ends here.
                    if(bytes > 0)
                    {
                        // The array is sized for the worst case number of characters these bytes
                        // can decode to, including any bytes the decoder held back from the
                        // previous read.
                        char[] chars = new char[Encoding.UTF8.GetMaxCharCount(bytes)];
                        string data = new string(chars, 0, m_Decoder.GetChars(m_Buffer, 0, bytes, chars, 0));

                        if(!string.IsNullOrEmpty(data))
                        {
                            m_Data.Append(data);
                            data = m_Data.ToString();

                            // Frames are only parsed when both markers are present; otherwise all
                            // the text stays in m_Data for the next read.
                            if(data.IndexOf("\u0001", StringComparison.OrdinalIgnoreCase) > -1 && data.IndexOf("\u0002", StringComparison.OrdinalIgnoreCase) > -1)
                            {
                                // m_Data is emptied because data now holds a full copy of it; any
                                // leftover is appended back below.
                                m_Data.Clear();

                                while(data.IndexOf("\u0001", StringComparison.OrdinalIgnoreCase) > -1 && data.IndexOf("\u0002", StringComparison.OrdinalIgnoreCase) > -1)
                                {
                                    int startCommand = data.IndexOf("\u0001", StringComparison.OrdinalIgnoreCase);
                                    int endCommand   = data.IndexOf("\u0002", StringComparison.OrdinalIgnoreCase);

                                    if(startCommand < endCommand)
                                    {
                                        string command = data.Substring(startCommand + 1, endCommand - startCommand - 1);
                                        if(!string.IsNullOrEmpty(command))
                                            DataReceived?.Invoke(this, new ClientDataReceivedEventArgs {Data = command});
                                    }

                                    // Everything up to and including the end marker is consumed,
                                    // whether or not a message was raised.
                                    data = data.Substring(endCommand + 1);
                                }

                                if(!string.IsNullOrEmpty(data))
                                {
                                    // Setting the level to 1 and then indenting writes this line
                                    // at level 2, and the level is left at 1 afterwards.
                                    Trace.IndentLevel = 1;
                                    Trace.Indent();
                                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Still to parse: {0}", data));
                                    Trace.Unindent();
                                    m_Data.Append(data);
                                }
                            }
                        }
                    }
                    else
                    {
                        OnLostConnection();
                        return;
                    }

                    // The next read reuses m_Buffer, so it must not start until the decoding above
                    // is done.
                    if(stream.CanRead)
                        stream.BeginRead(m_Buffer, 0, m_Buffer.Length, ReadCallback, stream);
                }
                catch(IOException)
                {
                    // An I/O failure during EndRead is treated as a lost connection.
                    OnLostConnection();
                }
                catch(Exception exception)
                {
                    // Other failures, such as the stream being disposed by Stop, are only reported
                    // as a lost connection while not stopping.
                    Trace.TraceError("ReadCallback: {0}", exception.Message);
                    if(!m_Stopping)
                        OnLostConnection();
                }
            }
        }

        private void OnLostConnection()
        {
            // The event carries no data; a handler does not learn why the connection was lost.
            LostConnection?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(
            bool isDisposing)
        {
            // Disposing only calls Stop, which closes the socket; the event handlers stay
            // attached.
            if(isDisposing)
                Stop();
        }

        #endregion
    }
}
