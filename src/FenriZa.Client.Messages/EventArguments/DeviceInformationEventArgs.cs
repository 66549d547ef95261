using System;

namespace FenriZa.Client.Messages.EventArguments
{
    /// <summary>
    /// Skin id and grid size; all three are zero unless set.
    /// </summary>
    public class DeviceInformationEventArgs : EventArgs
    {
        public int SkinId { get; set; }
        public int GridColums { get; set; }
        public int GridRows { get; set; }
    }
}
