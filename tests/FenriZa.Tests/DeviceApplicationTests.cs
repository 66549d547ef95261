using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using log4net;
using log4net.Config;
using FenriZa.Device.Comms;
using Solnotec.Core.Communication.Client;
using Solnotec.PSES.Common;
using Solnotec.PSES.Common.Json;
using Xunit;

namespace FenriZa.Tests
{
    public class DeviceApplicationTests
    {
        [Fact]
        public void AnswersSubscriptionAndDeviceInformationFromItsSettings()
        {
            using (var device = new DeviceHarness())
            {
                // The harness rewrites only the port in a fresh settings file, so every other
                // expected value comes from DeviceSettings defaults.
                Assert.Equal("SubscriptionInformation|DeviceApp|LabelPrinters|1234567890|1.0.0.0", device.Ask("RequestSubscriptionInformation"));
                Assert.Equal("StartProcess|LabelPrinters", device.Ask("DeviceInformation|1|4|5"));
                Assert.True(File.Exists(device.SettingsFile));
            }
        }

        [Fact]
        public void AnswersHeartbeatAndSendsOneWhenIdle()
        {
            using (var device = new DeviceHarness())
            {
                Assert.Equal("Heartbeat|LabelPrinters", device.Ask("Heartbeat"));
            }

            // Short interval and checkTime make the unprompted heartbeat arrive well within the
            // 10-second Timeout.
            using (var idleDevice = new DeviceHarness(interval: 100, checkTime: 300))
            {
                Assert.Equal("Heartbeat|LabelPrinters", idleDevice.Receive());
            }
        }

        [Fact]
        public void ReconnectsWhenTheServerSaysDisconnect()
        {
            using (var device = new DeviceHarness())
            {
                device.Send("Disconnect|200");
                // This takes the second accepted connection (the constructor took the first) and
                // makes it the target of later sends.
                device.WaitForConnection();
                Assert.Equal("Heartbeat|LabelPrinters", device.Ask("Heartbeat"));
            }
        }

        [Fact]
        public void KeepsServingAfterMessagesItCannotCarryOut()
        {
            using (var device = new DeviceHarness())
            {
                device.Send("ErrorMessage|E1|text");
                device.Send("NoSuchMessage");
                device.Send("DeviceEndPointMessage|{\"DeviceEndPointType\":\"BOGUS\",\"ReturnDeviceId\":\"Server1\"}");
                // The reply must be the heartbeat answer, so none of the three messages above may
                // produce any message first.
                Assert.Equal("Heartbeat|LabelPrinters", device.Ask("Heartbeat"));
            }

            // An end point thread goes on to the next message after one it cannot process
            var processed = new ManualResetEventSlim();
            using (var thread = new TcpThread(new ClientCommunicator(), processed.Set, "LabelPrinters"))
            {
                thread.Start();
                thread.Add(new DeviceEndPointMessage { ReturnDeviceId = "Server1" });
                // FreePort returns a port nothing listens on, so this request cannot connect.
                // processed must still be signalled within Timeout, after the bad first message.
                thread.Add(new DeviceEndPointMessage { DeviceEndPointType = "TCPRESPONSEREQUEST", Address = "127.0.0.1", Port = DeviceHarness.FreePort(), Message = "hello", ReturnDeviceId = "Server1" });
                Assert.True(processed.Wait(DeviceHarness.Timeout));
            }
        }

        [Fact]
        public void LogCleanupDeletesOnlyOldDatedFilesOfTheAppConfigAppender()
        {
            var config = new XmlDocument();
            config.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceApplication.config"));
            // log4net is configured from the application's own config so Log4NetManager sees its
            // appender.
            XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), (XmlElement)config.SelectSingleNode("/configuration/log4net"));

            var logs = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs")).FullName;
            var old = Path.Combine(logs, "DeviceApplication_20200101.log");
            // The file dated yesterday must survive.
            var recent = Path.Combine(logs, "DeviceApplication_" + DateTime.Now.AddDays(-1).ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
            var otherPrefix = Path.Combine(logs, "Other_20200101.log");
            foreach (var file in new[] { old, recent, otherPrefix })
            {
                File.WriteAllText(file, "log");
            }

            using (var manager = new Log4NetManager())
            {
                manager.StartCleanup(5, 100);
                // Polls for up to 100 x 100 ms = 10 s rather than assuming the cleanup is done
                // when StartCleanup returns.
                for (var i = 0; i < 100 && File.Exists(old); i++)
                {
                    Thread.Sleep(100);
                }
            }

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
            Assert.True(File.Exists(otherPrefix));
        }
    }
}
