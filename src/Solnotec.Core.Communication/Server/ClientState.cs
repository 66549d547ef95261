/*
 * Per-connection state for the server: the wrapped client, its receive buffer, partly received
 * text and a UTF-8 decoder that keeps split characters between reads.
 */
using System.Text;
using Solnotec.Core.Communication.Interfaces;

namespace Solnotec.Core.Communication.Server
{
    /// <summary>
    /// Class that holds a TcpClient and related data
    /// </summary>
    internal class ClientState
    {
        #region Properties

        public ITcpClientWrapper         Client { get; set; }

        public byte[]                     Buffer { get; set; }

        #endregion

        #region Public members

        public StringBuilder     ClientData = new StringBuilder();

        public Decoder           Decoder    = Encoding.UTF8.GetDecoder();

        #endregion
    }
}
