/*
 * Holds one process-wide set of SMTP values in static properties and sends messages with them.
 * AssignProperties must run before Send: it copies host, port, user, sender and recipient from an
 * EmailLogFileSettings and decrypts the stored password. Each Send builds and disposes a new
 * Email, and any exception, including Email's own check for a blank From or To, is logged rather
 * than raised.
 */
using System;
using System.Net.Mail;
using System.Reflection;
using log4net;
using FenriZa.Common.Settings;
using FenriZa.Common.Security;

namespace FenriZa.Common.Support
{
    public static class EmailHelper
    {
        #region attributes and constructor

        private static readonly ILog s_Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region properties

        public static string Host
        {
            get;
            set;
        }

        public static int Port
        {
            get;
            set;
        }

        public static string UserName
        {
            get;
            set;
        }

        public static string Password
        {
            get;
            set;
        }

        public static string From
        {
            get;
            set;
        }

        public static string To
        {
            get;
            set;
        }

        #endregion

        public static void AssignProperties(EmailLogFileSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            EmailHelper.Host = settings.EmailHost;
            EmailHelper.Port = settings.EmailPort;
            EmailHelper.UserName = settings.EmailUserName;
            // If the setting is not Base64 output of StringCipher.Encrypt with this passphrase,
            // Decrypt throws, leaving Host, Port and UserName already set while Password, From and
            // To keep their earlier values.
            EmailHelper.Password = StringCipher.Decrypt(settings.EmailPassword, "<ENCRYPTION_PASSPHRASE>");
            EmailHelper.From = settings.FromEmailAddress;
            // Send mails whatever To holds, which this line sets to the support address.
            EmailHelper.To = settings.SupportEmailAddress;
        }

        public static void Send(string subject, string body)
        {
            try
            {
                using (Email email = new Email(EmailHelper.Host, EmailHelper.Port, EmailHelper.UserName, EmailHelper.Password))
                {
                    email.Send(EmailHelper.From, EmailHelper.To, subject, body);
                }
            }
            catch (Exception ex)
            {
                s_Log.Fatal("Email helper sending email", ex);
            }
        }
    }
}
