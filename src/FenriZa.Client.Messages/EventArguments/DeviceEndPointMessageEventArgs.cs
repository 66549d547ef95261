using System;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Client.Messages.EventArguments
{
    /// <summary>
    /// Carries a DeviceEndPointMessage to handlers; it is null unless set.
    /// </summary>
    public class DeviceEndPointMessageEventArgs : EventArgs
    {
        public DeviceEndPointMessage DeviceEndPointMessage { get; set; }
    }
}
