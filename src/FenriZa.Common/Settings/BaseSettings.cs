using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Globalization;
using log4net;
using FenriZa.Common.Exceptions;

namespace FenriZa.Common.Settings
{
    /// <summary>Base class all settings files must inherit from</summary>
    public abstract class BaseSettings : IDisposable
    {
        /// <summary>
        /// GetCurrentMethod resolves to BaseSettings, so every derived settings class logs under
        /// this one logger.
        /// </summary>
        protected static readonly ILog s_Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private DataTable m_ConfigTable = null;
        private string m_Filename = null;
        private bool m_Disposed = false;

        /// <summary>Constructor</summary>
        /// <param name="tableName">
        /// Name of the table holding the settings
        /// </param>
        /// <param name="filename">
        /// The path and filename of the XML file where the options are going to be saved
        /// </param>
        protected BaseSettings(string tableName, string filename)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("filename");
            }

            m_Filename = filename;
            // The table starts without columns. The derived AddColumns supplies them on the first
            // Load.
            m_ConfigTable = new DataTable(tableName);
        }

        /// <summary>Load the settings from the file</summary>
        public virtual void Load()
        {
            // Columns are added only once, so calling Load again does not add duplicate column
            // names, which DataTable would reject.
            if (m_ConfigTable.Columns.Count == 0)
            {
                this.AddColumns();
            }

            try
            {
                // Rows are cleared first, so ReadXml does not append to rows from an earlier Load.
                m_ConfigTable.Rows.Clear();

                if (File.Exists(m_Filename))
                {
                    m_ConfigTable.ReadXml(m_Filename);
                }
            }
            catch (Exception ex)
            {
                // Read failures are logged, not rethrown. Load then continues with whatever rows
                // remain, possibly none, and falls back to defaults.
                s_Log.Fatal("Error loading settings file", ex);
            }

            // Row 0 must exist because AssignColumn and RetrieveColumn always use it. A new row
            // takes each column's DefaultValue, so a missing file yields all defaults.
            if (m_ConfigTable.Rows.Count == 0)
            {
                m_ConfigTable.Rows.Add(m_ConfigTable.NewRow());
            }

            AssignProperties();
        }

        /// <summary>Save the settings in the file</summary>
        public void Save()
        {
            // Rows are only filled by Load, so calling Save before Load writes nothing.
            if (m_ConfigTable.Rows.Count > 0)
            {
                this.CreateFolder();
                // Copies the derived class's properties into row 0 before writing.
                this.AssignColumnsToSave();
                m_ConfigTable.WriteXml(m_Filename);
            }
        }

        /// <summary>Resets the settings in the file to the default values</summary>
        public void Reset()
        {
            this.CreateFolder();

            // With the file deleted, Load falls back to a default row, which Save then writes out
            // as a fresh file.
            if (File.Exists(m_Filename))
            {
                File.Delete(m_Filename);
            }

            Load();

            Save();
        }

        /// <summary>Add all the required columns</summary>
        /// <remarks>
        /// At least one column must be added in the derived class
        /// </remarks>
        protected virtual void AddColumns()
        {
        }

        /// <summary>Add a config item to the settings</summary>
        /// <param name="column">Column name</param>
        /// <param name="datatype">Column type</param>
        /// <param name="defaultValue">Column default value</param>
        protected void AddColumn(string column, Type datatype, object defaultValue)
        {
            DataColumn dataColumn = new DataColumn(column, datatype);
            dataColumn.DefaultValue = defaultValue;
            m_ConfigTable.Columns.Add(dataColumn);
        }

        /// <summary>Assign the columns to be saved</summary>
        protected virtual void AssignColumnsToSave()
        {
        }

        /// <summary>Assigns a columns value from an internal property</summary>
        /// <param name="column">Column name</param>
        /// <param name="value">Column value</param>
        protected void AssignColumn(string column, object value)
        {
            if (m_ConfigTable.Columns.Contains(column))
            {
                // Only row 0 is ever written. DataTable throws if the value cannot be stored in
                // the column's type.
                m_ConfigTable.Rows[0][column] = value;
            }
            else
            {
                throw
                    new InvalidColumnException(
                    string.Format(CultureInfo.InvariantCulture, "Cannot find column: {0}", column));
            }
        }

        /// <summary>Assigns all the properties from the settings in the file</summary>
        protected virtual void AssignProperties()
        {
        }

        /// <summary>Retrieves a columns value</summary>
        /// <typeparam name="T">Column type to retrieve</typeparam>
        /// <param name="column">Column name</param>
        /// <returns>Retrieved column value</returns>
        protected T RetrieveColumn<T>(string column)
        {
            T retVal = default(T);

            if (m_ConfigTable.Columns.Contains(column))
            {
                // A null stored value, e.g. an element absent from the file, falls back to the
                // column's DefaultValue, read from a detached new row. Convert.ChangeType uses the
                // current culture.
                if (m_ConfigTable.Rows[0].IsNull(column))
                {
                    DataRow newRow = m_ConfigTable.NewRow();
                    retVal = (T)Convert.ChangeType(newRow[column], typeof(T));
                }
                else
                {
                    retVal = (T)Convert.ChangeType(m_ConfigTable.Rows[0][column], typeof(T));
                }
            }
            else
            {
                throw
                    new InvalidColumnException(
                    string.Format(CultureInfo.InvariantCulture, "Cannot find column: {0}", column));
            }

            return retVal;
        }

        private void CreateFolder()
        {
            // A bare file name has an empty directory part, so no folder is created and the file
            // goes to the working directory.
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(m_Filename)) && !Directory.Exists(Path.GetDirectoryName(m_Filename)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_Filename));
            }
        }

        /// <summary>Disposes object from memory</summary>
        /// <param name="disposing">
        /// True if object is being disposed
        /// False if object is being en-queued into the garbage collector
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // After the first call, further calls do nothing.
            if (!m_Disposed)
            {
                if (disposing)
                {
                    m_ConfigTable.Dispose();
                }

                m_ConfigTable = null;
                m_Disposed = true;
            }
        }

        /// <summary>Disposes object from memory</summary>
        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
