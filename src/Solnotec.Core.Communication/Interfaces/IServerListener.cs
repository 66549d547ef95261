using System;
using Solnotec.Core.Communication.EventArguments;

namespace Solnotec.Core.Communication.Interfaces
{
    /// <summary>
    /// Interface that a server should implement for communication handling
    /// on server side
    /// </summary>
    public interface IServerListener
    {
        /// <summary>
        /// Event raised when a client connection is established
        /// </summary>
        event EventHandler<ClientConnectedEventArgs>    ClientConnected;

        /// <summary>
        /// Event raised when data is receieved from client
        /// </summary>
        event EventHandler<ServerDataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Sends data to client
        /// </summary>
        /// <param name="data">Data to send to client</param>
        /// <param name="client">Client to send data to</param>
        void Send(
            string           data,
            ITcpClientWrapper client);

        /// <summary>
        /// Starts the listener on the default port (18181)
        /// </summary>
        void Start();

        /// <summary>
        /// Starts the listener on the supplied port
        /// </summary>
        /// <param name="port">Port number to listen to</param>
        void Start(int port);

        /// <summary>
        /// Stops the listener
        /// </summary>
        void Stop();
    }
}
