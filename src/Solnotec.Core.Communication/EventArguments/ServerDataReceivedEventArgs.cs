using System;
using Solnotec.Core.Communication.Interfaces;

namespace Solnotec.Core.Communication.EventArguments
{
    /// <summary>
    /// Class that wraps content of data received from a client connection
    /// </summary>
    public class ServerDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the data received from the client.
        /// </summary>
        /// <value>
        /// The data received from the client.
        /// </value>
        public String Data { get; set; }

        /// <summary>
        /// Gets or sets the client that sent sent the data.
        /// </summary>
        /// <value>
        /// The client that sent the data.
        /// </value>
        public ITcpClientWrapper Client { get; set; }
    }
}
