/*
 * Adds six email columns on top of the inherited log column, each with a default that
 * RetrieveColumn falls back to when the stored cell is null. BaseSettings.Load calls AddColumns
 * only while the table has no columns, then AssignProperties to copy row 0 into these properties.
 * Save calls AssignColumnsToSave to copy them back before writing the XML. Each override calls
 * base first, so the inherited column is handled before these, and the names used in all three
 * methods must match or InvalidColumnException is thrown.
 */
using FenriZa.Common.Exceptions;

namespace FenriZa.Common.Settings
{
    public abstract class EmailLogFileSettings : LogFileSettings
    {
        #region constructor

        protected EmailLogFileSettings(string tableName, string filename)
            : base(tableName, filename)
        {
        }
        #endregion

        #region Properties

        public string EmailHost
        {
            get;
            set;
        }

        public int EmailPort
        {
            get;
            set;
        }

        public string EmailUserName
        {
            get;
            set;
        }

        public string EmailPassword
        {
            get;
            set;
        }

        public string SupportEmailAddress
        {
            get;
            set;
        }

        public string FromEmailAddress
        {
            get;
            set;
        }

        #endregion

        protected override void AddColumns()
        {
            base.AddColumns();

            this.AddColumn("EmailHost", typeof(string), "smtp.office365.com");
            // Declared as int so that RetrieveColumn<int> reads it with Convert.ChangeType and the
            // XML keeps a numeric value.
            this.AddColumn("EmailPort", typeof(int), 587);
            this.AddColumn("EmailUserName", typeof(string), "mailer@vendor.example");
            // EmailHelper.AssignProperties passes this value to StringCipher.Decrypt, so this
            // default and any saved value must be Base64 output of StringCipher.Encrypt made with
            // the same passphrase.
            this.AddColumn("EmailPassword", typeof(string), "<ENCRYPTED_EMAIL_PASSWORD>");
            this.AddColumn("SupportEmailAddress", typeof(string), "support@helpdesk.example");
            this.AddColumn("FromEmailAddress", typeof(string), "app.support@vendor.example");
        }

        protected override void AssignProperties()
        {
            base.AssignProperties();

            EmailHost = this.RetrieveColumn<string>("EmailHost");
            EmailPort = this.RetrieveColumn<int>("EmailPort");
            EmailUserName = this.RetrieveColumn<string>("EmailUserName");
            EmailPassword = this.RetrieveColumn<string>("EmailPassword");
            SupportEmailAddress = this.RetrieveColumn<string>("SupportEmailAddress");
            FromEmailAddress = this.RetrieveColumn<string>("FromEmailAddress");
        }

        protected override void AssignColumnsToSave()
        {
            base.AssignColumnsToSave();

            this.AssignColumn("EmailHost", EmailHost);
            this.AssignColumn("EmailPort", EmailPort);
            this.AssignColumn("EmailUserName", EmailUserName);
            this.AssignColumn("EmailPassword", EmailPassword);
            this.AssignColumn("SupportEmailAddress", SupportEmailAddress);
            this.AssignColumn("FromEmailAddress", FromEmailAddress); 
        }
    }
}
