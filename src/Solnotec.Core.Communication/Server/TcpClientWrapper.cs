using System.IO;
using System.Net.Sockets;
using Solnotec.Core.Communication.Interfaces;

namespace Solnotec.Core.Communication.Server
{
    /// <summary>
    /// Simple class that wraps the TcpClient class
    /// </summary>
    public class TcpClientWrapper : ITcpClientWrapper
    {
        #region Private members

        /// <summary>
        /// Set only in the constructor and never checked, so a null client fails with
        /// NullReferenceException on first use.
        /// </summary>
        private readonly TcpClient m_Client;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TcpClientWrapper"/> class.
        /// </summary>
        /// <param name="client">TcpClient to wrap</param>
        public TcpClientWrapper(TcpClient client)
        {
            m_Client = client;
        }

        #endregion

        #region ITcpClientWrapper Members

        /// <summary>
        /// Returns stream wrapped by TcpClient
        /// </summary>
        /// <returns>Stream object to be used when talking with client</returns>
        public Stream GetStream()
        {
            // TcpClient.GetStream throws InvalidOperationException when not connected, and
            // ObjectDisposedException after Close.
            return m_Client.GetStream();
        }

        /// <summary>
        /// Closes and disposes of client
        /// </summary>
        public void Close()
        {
            m_Client.Close();
        }

        /// <summary>
        /// Returns a boolean indicating whether the client is connected or not
        /// </summary>
        public bool Connected
        {
            // Reflects socket state as of the last I/O operation, not a live check of the remote
            // end.
            get { return m_Client.Connected; }
        }

        #endregion
    }
}
