namespace Solnotec.PSES.Common.Json
{
    #region Usings

    #endregion


    /// <summary>
    /// Command Message object
    /// </summary>
    public class CommandMessage
    {
        #region Public

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        public string Command { get; set; }

        /// <summary>
        /// Gets or sets the monitor id.
        /// </summary>
        /// <value>The monitor id.</value>
        public string MonitorId { get; set; }

        /// <summary>
        /// Gets or sets the device id.
        /// </summary>
        /// <value>The device id.</value>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the process.
        /// </summary>
        /// <value>The process.</value>
        public string Process { get; set; }

        #endregion
    }
}
