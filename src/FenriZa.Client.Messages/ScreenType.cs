namespace FenriZa.Client.Messages
{
    /// <summary>
    /// Type of screen data recieved from/sent to the server controller
    /// </summary>
    public enum ScreenType
    {
        /// <summary>
        /// Menu screens
        /// </summary>
        Menu = 0,

        /// <summary>
        /// User Screens
        /// </summary>
        User = 1
    }
}
