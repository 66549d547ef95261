namespace Solnotec.PSES.Common.Json
{
    /// <summary>
    /// Device End Point Message object
    /// </summary>
    public class DeviceEndPointMessage
    {
        #region Public

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the type of the device end point.
        /// </summary>
        /// <value>The type of the device end point.</value>
        public string DeviceEndPointType { get; set; }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>The timeout.</value>
        public int Timeout { get; set; }

        /// <summary>
        /// Gets or sets the return device id, optional when message is returned.
        /// </summary>
        /// <value>The return device id.</value>
        public string ReturnDeviceId { get; set; }

        #endregion
    }
}
