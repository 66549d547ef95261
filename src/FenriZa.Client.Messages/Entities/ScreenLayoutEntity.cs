using System.Collections.Generic;

namespace FenriZa.Client.Messages.Entities
{
    /// <summary>
    /// One control placed on the screen grid by Column, Row and spans; list and Table properties
    /// start null.
    /// </summary>
    public class ScreenLayoutEntity
    {
        public string Name { get; set; }
        public string ItemType { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
        public int ColumnSpan { get; set; }
        public int RowSpan { get; set; }
        public string Text { get; set; }
        public ControlAction ControlAction { get; set; }
        public int ProcessId { get; set; }
        public int StyleId { get; set; }
        public List<string> ReturnVariables { get; set; }
        public int TabIndex { get; set; }
        public DataTableEntity Table { get; set; }
        public List<string> ColumnHeaders { get; set; }
        public List<int> ColumnWidths { get; set; }
    }
}
