using System.IO;

namespace Solnotec.Core.Communication.Interfaces
{
    /// <summary>
    /// Wrapper interface for TcpClient object
    /// </summary>
    public interface ITcpClientWrapper
    {
        /// <summary>
        /// Returns stream wrapped by TcpClient
        /// </summary>
        /// <returns>Stream object to be used when talking with client</returns>
        Stream GetStream();

        /// <summary>
        /// Closes and disposes of client
        /// </summary>
        void Close();

        /// <summary>
        /// Returns a boolean indicating whether the client is connected or not
        /// </summary>
        bool Connected { get;}
    }
}
