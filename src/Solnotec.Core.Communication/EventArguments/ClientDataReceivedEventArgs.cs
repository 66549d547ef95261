using System;

namespace Solnotec.Core.Communication.EventArguments
{
    /// <summary>
    /// Class that wraps content of data received from a server
    /// </summary>
    public class ClientDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the data received.
        /// </summary>
        /// <value>
        /// The data received.
        /// </value>
        public String Data { get; set; }
    }
}
