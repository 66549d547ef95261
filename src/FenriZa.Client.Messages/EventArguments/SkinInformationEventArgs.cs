using FenriZa.Client.Messages.Entities;
using System;
using System.Collections.Generic;

namespace FenriZa.Client.Messages.EventArguments
{
    /// <summary>
    /// Styles is null unless assigned by whoever raises the event.
    /// </summary>
    public class SkinInformationEventArgs : EventArgs
    {
        public List<StyleEntity> Styles { get; set; }
    }
}
