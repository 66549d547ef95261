namespace Solnotec.PSES.Common.Json
{
    #region Usings

    #endregion


    /// <summary>
    /// Command Result device object
    /// </summary>
    public class CommandResultDevice
    {
        #region Public

        /// <summary>
        /// Gets or sets the device id.
        /// </summary>
        /// <value>The device id.</value>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public string DeviceType { get; set; }

        #endregion
    }
}
