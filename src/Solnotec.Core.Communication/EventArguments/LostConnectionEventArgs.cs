using System;
using Solnotec.Core.Communication.Interfaces;

namespace Solnotec.Core.Communication.EventArguments
{
    /// <summary>
    /// Class that wraps content of lost connection with a client
    /// </summary>
    public class LostConnectionEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the client.
        /// </summary>
        /// <value>
        /// The client.
        /// </value>
        public ITcpClientWrapper Client { get; set; }
    }
}
