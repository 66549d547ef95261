/*
 * Wraps one SmtpClient set up at construction for SSL, network delivery, a timeout and explicit
 * credentials, and sends plain UTF-8 messages through it. Send throws for a blank sender or
 * recipient, but logs and swallows any failure while building or sending the message, so SMTP
 * errors never reach the caller. Dispose releases the client once.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using log4net;
using System.Text;

namespace FenriZa.Common.Support
{
    public class Email : IDisposable
    {
        #region attributes and constructor

        private static readonly ILog s_Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private SmtpClient m_Client = null;
        private bool m_IsDisposed = false;

        public Email(string host, int port, string userName, string password)
        {
            m_Client = new SmtpClient(host, port);
            m_Client.EnableSsl = true;
            // Timeout is in milliseconds, so 30000 allows 30 seconds per send before it fails and
            // is logged.
            m_Client.Timeout = 30000;
            m_Client.DeliveryMethod = SmtpDeliveryMethod.Network;
            m_Client.UseDefaultCredentials = false;
            m_Client.Credentials = new NetworkCredential(userName, password);
        }
        #endregion

        public void Send(string from, string to, string subject, string body)
        {
            // These checks run outside the try, so the exceptions reach the caller rather than
            // being logged.
            if (string.IsNullOrWhiteSpace(from))
            {
                throw new ArgumentNullException("from");
            }

            if (string.IsNullOrWhiteSpace(to))
            {
                throw new ArgumentNullException("to");
            }

            try
            {
                using (MailMessage email = new MailMessage(from, to, subject, body))
                {
                    email.BodyEncoding = Encoding.UTF8;
                    email.DeliveryNotificationOptions = DeliveryNotificationOptions.None;
                    m_Client.Send(email);
                }
            }
            catch (Exception ex)
            {
                s_Log.Fatal("Sending email", ex);
                // The body is logged on its own line so the undelivered content is still recorded.
                s_Log.FatalFormat("Email body was: {0}", body);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_IsDisposed)
            {
                if (disposing)
                {
                    if (m_Client != null)
                    {
                        m_Client.Dispose();
                        m_Client = null;
                    }
                }
                // Set even when disposing is false, so a later Dispose(true) skips releasing the
                // client.
                m_IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
