namespace Solnotec.PSES.Common.Json
{

    #region Usings

    using System.Collections.Generic;

    #endregion


    /// <summary>
    /// Command Result message object
    /// </summary>
    public class CommandResultMessage
    {
        #region Public

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        public string Result { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the devices.
        /// </summary>
        /// <value>The devices.</value>
        public List<CommandResultDevice> Devices { get; set; }

        /// <summary>
        /// Gets or sets the loaded processes.
        /// </summary>
        /// <value>The loaded processes.</value>
        public List<string> LoadedProcesses { get; set; }

        #endregion
    }
}
