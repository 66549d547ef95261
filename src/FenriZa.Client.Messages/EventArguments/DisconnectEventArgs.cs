using System;

namespace FenriZa.Client.Messages.EventArguments
{
    /// <summary>
    /// ReconnectTime is zero unless set by whoever raises the event.
    /// </summary>
    public class DisconnectEventArgs : EventArgs
    {
        public int ReconnectTime { get; set; }
    }
}
