namespace Solnotec.Core.Communication.Interfaces
{
    /// <summary>
    /// Interface for client settings
    /// </summary>
    public interface IClientSettings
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
        /// Gets or sets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        int Port
        {
            // Any int is accepted here, but TCP ports only run from 0 to 65535, so an out-of-range
            // value surfaces only when a connection is attempted.
            get;
            set;
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        void Load();

        /// <summary>
        /// Saves this instance.
        /// </summary>
        void Save();
    }
}
