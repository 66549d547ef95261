namespace Solnotec.Core.Communication.Interfaces
{
    /// <summary>
    /// Interface for client connection
    /// </summary>
    public interface IClientConnection
    {
        /// <summary>
        /// Gets or sets the name of the host.
        /// </summary>
        /// <value>
        /// The name of the host.
        /// </value>
        string HostName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connecting.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connecting; otherwise, <c>false</c>.
        /// </value>
        bool IsConnecting
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether an error has occured.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has an error; if no problems occur, <c>false</c>.
        /// </value>
        bool HasError
        {
            // The contract does not tie this flag to ErrorConnecting; the setter is public and the
            // flag keeps whatever value was last assigned.
            get;
            set;
        }

        /// <summary>
        /// Called when there is a problem with the connection to the server.
        /// </summary>
        void ErrorConnecting();

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        int Port
        {
            // Any int is accepted here, but TCP ports only run from 0 to 65535, so range checks
            // must happen where the value is set or used.
            get;
            set;
        }
    }
}
