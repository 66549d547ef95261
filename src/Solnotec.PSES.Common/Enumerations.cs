namespace Solnotec.PSES.Common
{
    #region Usings

    #endregion


    /// <summary>
    /// Exposes the messages to be sent to clients
    /// </summary>
    public enum ClientMessages
    {
        /// <summary>
        /// Client is requesting subscription information
        /// </summary>
        RequestSubscriptionInformation = 0,

        /// <summary>
        /// Clients subscription information is invalid
        /// </summary>
        InvalidSubscriptionInformation,

        /// <summary>
        /// Return device information
        /// </summary>
        DeviceInformation,

        /// <summary>
        /// Return skin information
        /// </summary>
        SkinInformation,

        /// <summary>
        /// Screen layout
        /// </summary>
        ScreenLayout,

        /// <summary>
        /// Return heartbeat
        /// </summary>
        Heartbeat,

        /// <summary>
        /// Device end point message
        /// </summary>
        DeviceEndPointMessage,

        /// <summary>
        /// Error message
        /// </summary>
        ErrorMessage,

        /// <summary>
        /// Disconnect
        /// </summary>
        Disconnect,

        /// <summary>
        /// Return command result
        /// </summary>
        CommandResult
    }

    /// <summary>
    /// Exposes the Message the server is to send to clients
    /// </summary>
    public enum ServerMessages
    {
        /// <summary>
        /// Server is sending subscription information
        /// </summary>
        SubscriptionInformation = 0,

        /// <summary>
        /// Server is advising client to start process with supplied parameters
        /// </summary>
        StartProcess = 1,

        /// <summary>
        /// Server is advising client to return skin information
        /// </summary>
        RequestSkinInformation = 2,

        /// <summary>
        /// Return skin information
        /// </summary>
        ScreenLayoutConfirm = 3,

        /// <summary>
        /// Send heartbeat
        /// </summary>
        Heartbeat = 4,

        /// <summary>
        /// Server is issuing command
        /// </summary>
        Command = 5,

        /// <summary>
        /// Device end point message
        /// </summary>
        DeviceEndPointMessage = 6
    }
}
