using System;

namespace FenriZa.Client.Messages.EventArguments
{
    /// <summary>
    /// Both code and text are null unless set by the raiser.
    /// </summary>
    public class ErrorMessageEventArgs : EventArgs
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
