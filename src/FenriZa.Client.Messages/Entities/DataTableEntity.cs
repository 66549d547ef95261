using System.Collections.Generic;

namespace FenriZa.Client.Messages.Entities
{
    public class DataTableEntity
    {
        public DataTableEntity()
        {
            Columns = new List<string>();
            Rows = new List<Dictionary<string, object>>();
        }

        public List<string> Columns { get; private set; }
        public List<Dictionary<string, object>> Rows { get; private set; }

        /// <summary>
        /// Returns a row keyed by every current column with null values; it is not added to Rows.
        /// </summary>
        public Dictionary<string, object> NewRow()
        {
            var newRow = new Dictionary<string, object>();
            foreach (var column in Columns)
            {
                newRow[column] = null;
            }
            return newRow;
        }
    }
}
