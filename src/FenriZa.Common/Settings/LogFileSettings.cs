/*
 * Adds an int column NumberDaysToKeepLogFiles, default 5, to the settings table and maps it to a
 * property. Load fills the property through AssignProperties and Save writes it back through
 * AssignColumnsToSave. Derived classes extend all three hooks and call base first.
 */
using FenriZa.Common.Exceptions;

namespace FenriZa.Common.Settings
{
    public abstract class LogFileSettings : BaseSettings
    {
        #region constructor

        protected LogFileSettings(string tableName, string filename)
            : base(tableName, filename)
        {
        }
        #endregion

        #region Properties

        public int NumberDaysToKeepLogFiles
        {
            get;
            set;
        }
        #endregion

        protected override void AddColumns()
        {
            base.AddColumns();

            this.AddColumn("NumberDaysToKeepLogFiles", typeof(int), 5);
        }

        protected override void AssignProperties()
        {
            base.AssignProperties();

            NumberDaysToKeepLogFiles = this.RetrieveColumn<int>("NumberDaysToKeepLogFiles");
        }


        protected override void AssignColumnsToSave()
        {
            base.AssignColumnsToSave();

            this.AssignColumn("NumberDaysToKeepLogFiles", NumberDaysToKeepLogFiles);
        }
    }
}
