using System;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Client.Messages.EventArguments
{
    /// <summary>
    /// Carries a CommandResultMessage to handlers; it is null unless set.
    /// </summary>
    public class CommandResultEventArgs : EventArgs
    {
        public CommandResultMessage CommandResultMessage { get; set; }
    }
}
