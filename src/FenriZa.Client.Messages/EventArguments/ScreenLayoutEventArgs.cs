using FenriZa.Client.Messages.Entities;
using System;
using System.Collections.Generic;

namespace FenriZa.Client.Messages.EventArguments
{
    /// <summary>
    /// Controls is null unless assigned; ScreenType defaults to Menu (0).
    /// </summary>
    public class ScreenLayoutEventArgs : EventArgs
    {
        public List<ScreenLayoutEntity> Controls { get; set; }
        public ScreenType ScreenType { get; set; }
    }
}
