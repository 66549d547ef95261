using System;
using Solnotec.Core.Communication.EventArguments;

namespace Solnotec.Core.Communication.Interfaces
{
    /// <summary>
    /// Interface for a client to communicate with a server
    /// </summary>
    public interface IClientCommunicator : IDisposable
    {
        /// <summary>
        /// Event raised whenever data is received from the server
        /// </summary>
        event EventHandler<ClientDataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Event raised when client connection is lost
        /// </summary>
        event EventHandler LostConnection;

        /// <summary>
        /// Gets or sets the client connection.
        /// </summary>
        /// <value>
        /// The client connection.
        /// </value>
        IClientConnection ClientConnection { get; set; }

        /// <summary>
        /// Gets or sets the client settings.
        /// </summary>
        /// <value>
        /// The client settings.
        /// </value>
        IClientSettings ClientSettings { get; set; }

        /// <summary>
        /// Starts the client.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the client.
        /// </summary>
        void Stop();

        /// <summary>
        /// Sends the specified data to server.
        /// </summary>
        /// <param name="data">Data to send to server.</param>
        void Send(string    data);
    }
}
