using System;
using System.IO;
using System.Linq;
using System.Text;
using FenriZa.Common.Exceptions;
using FenriZa.Common.Security;
using FenriZa.Common.Settings;
using FenriZa.Common.Support;
using FenriZa.Device.Processor;
using Xunit;

namespace FenriZa.Tests
{
    public class SettingsAndSupportTests
    {
        [Fact]
        public void SupportEmailIsDeliveredAndAWrongPasswordSendsNothing()
        {
            // SMTP_STUB_DIR must name the folder where the local SMTP stub writes each received
            // message as a file.
            var mailFolder = Environment.GetEnvironmentVariable("SMTP_STUB_DIR");
            var folder = DeviceHarness.NewFolder();
            using (var settings = new SupportEmailSettings(Path.Combine(folder, "Email.xml")))
            {
                settings.Load();
                settings.EmailHost = "localhost";
                settings.EmailPort = 18125;
                settings.EmailUserName = "mailer";
                // The settings hold the password encrypted with the passphrase, not in plain text.
                settings.EmailPassword = StringCipher.Encrypt("secret", "<ENCRYPTION_PASSPHRASE>");
                EmailHelper.AssignProperties(settings);

                // The Guid keeps the subject unique, so Single ignores messages left in the folder
                // by earlier runs.
                var subject = "Device support " + Guid.NewGuid();
                EmailHelper.Send(subject, "The label printer is out of paper");
                var mail = Directory.GetFiles(mailFolder).Select(File.ReadAllText).Single(text => text.Contains(subject));
                // The test expects the body to appear as Base64 of its UTF-8 bytes in the stored
                // message, not as plain text.
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("The label printer is out of paper")), mail);
                Assert.Contains("From: app.support@vendor.example", mail);
                Assert.Contains("To: support@helpdesk.example", mail);

                settings.EmailPassword = StringCipher.Encrypt("wrong", "<ENCRYPTION_PASSPHRASE>");
                // The settings are assigned again so the next Send uses the changed password.
                EmailHelper.AssignProperties(settings);
                var refusedSubject = "Refused " + Guid.NewGuid();
                // With a refused login, Send must return without throwing and write no message.
                EmailHelper.Send(refusedSubject, "body");
                Assert.DoesNotContain(Directory.GetFiles(mailFolder).Select(File.ReadAllText), text => text.Contains(refusedSubject));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void StringCipherRoundTripsWithItsPassphraseOnly()
        {
            var first = StringCipher.Encrypt("s3cret ünïcode", "pass");
            // Encryption is not deterministic: the same text and passphrase give a different
            // ciphertext each time, so ciphertexts can't be compared to test whether two values
            // are equal.
            Assert.NotEqual(first, StringCipher.Encrypt("s3cret ünïcode", "pass"));
            Assert.Equal("s3cret ünïcode", StringCipher.Decrypt(first, "pass"));

            string wrong;
            // A wrong passphrase may either throw or return other text. Both count as a pass,
            // because null never equals the plaintext.
            try
            {
                wrong = StringCipher.Decrypt(first, "other pass");
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                wrong = null;
            }
            Assert.NotEqual("s3cret ünïcode", wrong);
        }

        [Fact]
        public void SettingsLoadDefaultsSaveChangesAndResetToDefaults()
        {
            var folder = DeviceHarness.NewFolder();
            var file = Path.Combine(folder, "Config", "DeviceConfig.xml");
            using (var settings = new DeviceSettings(file))
            {
                settings.Load();
                // These are the defaults Load produces when the file and its Config folder do not
                // exist yet.
                Assert.Equal(("127.0.0.1", 18181, "LabelPrinters", 5), (settings.HostName, settings.Port, settings.DeviceId, settings.NumberDaysToKeepLogFiles));

                settings.Port = 1234;
                settings.DeviceId = "Printer7";
                settings.NumberDaysToKeepLogFiles = 9;
                settings.Save();
            }

            // A fresh instance reads back from the file, so this proves Save persisted the
            // changes.
            using (var settings = new DeviceSettings(file))
            {
                settings.Load();
                Assert.Equal((1234, "Printer7", 9), (settings.Port, settings.DeviceId, settings.NumberDaysToKeepLogFiles));

                settings.Reset();
                Assert.Equal((18181, "LabelPrinters", 5), (settings.Port, settings.DeviceId, settings.NumberDaysToKeepLogFiles));
            }

            using (var settings = new MissingColumnSettings(Path.Combine(folder, "Missing.xml")))
            {
                Assert.Throws<InvalidColumnException>(() => settings.Load());
            }
            Directory.Delete(folder, true);
        }

        private sealed class SupportEmailSettings : EmailLogFileSettings
        {
            public SupportEmailSettings(string filename) : base("EmailConfig", filename)
            {
            }
        }

        private sealed class MissingColumnSettings : BaseSettings
        {
            public MissingColumnSettings(string filename) : base("DeviceConfig", filename)
            {
            }

            protected override void AssignProperties()
            {
                // Asking for a column that does not exist makes Load throw InvalidColumnException.
                RetrieveColumn<string>("NoSuchColumn");
            }
        }
    }
}
