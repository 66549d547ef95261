using System;
using System.Runtime.Serialization;

namespace Solnotec.Core.Communication.Exceptions
{
    /// <summary>
    /// Exception that is thrown when there is an issue with setting up
    /// the client connection
    /// </summary>
    [Serializable]
    public class ClientConnectionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientConnectionException"/> class.
        /// </summary>
        public ClientConnectionException()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientConnectionException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ClientConnectionException(
            string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientConnectionException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public ClientConnectionException(
            string      message,
            Exception   inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientConnectionException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected ClientConnectionException(
            SerializationInfo   info,
            StreamingContext    context)
            : base(info, context)
        { }
    }
}
