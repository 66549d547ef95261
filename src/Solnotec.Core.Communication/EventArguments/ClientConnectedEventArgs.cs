using System;
using Solnotec.Core.Communication.Interfaces;

namespace Solnotec.Core.Communication.EventArguments
{
    /// <summary>
    /// Class that wraps content of client connection
    /// </summary>
    public class ClientConnectedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the client.
        /// </summary>
        /// <value>
        /// The connected client.
        /// </value>
        public ITcpClientWrapper Client { get; set; }
    }
}
