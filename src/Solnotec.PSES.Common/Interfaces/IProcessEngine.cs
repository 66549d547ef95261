namespace Solnotec.PSES.Common.Interfaces
{
    #region Usings

    using Solnotec.PSES.Common.Entities;

    #endregion


    /// <summary>
    /// Process Engine
    /// </summary>
    public interface IProcessEngine : IProcessData
    {
        #region Interface

        /// <summary>
        /// Gets the process id.
        /// </summary>
        /// <value>The process id.</value>
        int ProcessId { get; }

        /// <summary>
        /// Runs the specified device information.
        /// </summary>
        /// <param name="deviceInformation">Information about the device.</param>
        /// <param name="clearData">if set to <c>true</c> [clear data].</param>
        void Run(DeviceEntity deviceInformation, bool clearData = true);

        /// <summary>
        /// Kills this instance.
        /// </summary>
        void Kill();

        /// <summary>
        /// Terminates the specified device information.
        /// </summary>
        /// <param name="deviceInformation">The device information.</param>
        void Terminate(DeviceEntity deviceInformation);

        #endregion
    }
}
