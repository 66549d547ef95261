using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FenriZa.Device.Processor;
using Newtonsoft.Json;
using Solnotec.Core.Communication.Client;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.Core.Communication.Server;
using Solnotec.PSES.Common.Json;
using Xunit;

namespace FenriZa.Tests
{
    /// <summary>A ServerListener as the PSES server and the device's Communication connected to it</summary>
    internal sealed class DeviceHarness : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly ServerListener m_Listener = new ServerListener();
        /// <summary>
        /// Listener events fire on I/O threads; the test thread takes from these with Timeout.
        /// </summary>
        private readonly BlockingCollection<string> m_Messages = new BlockingCollection<string>();
        private readonly BlockingCollection<ITcpClientWrapper> m_Connections = new BlockingCollection<ITcpClientWrapper>();
        private readonly Communication m_Communication;
        private ITcpClientWrapper m_Device;

        /// <summary>
        /// The idle heartbeat test shows short values make the device send unprompted. The long
        /// defaults keep such messages out of ordinary tests.
        /// </summary>
        public DeviceHarness(int interval = 60000, double checkTime = 65000)
        {
            // A fresh temp folder per harness, so tests never share a settings file.
            Folder = NewFolder();
            var port = FreePort();
            m_Listener.ClientConnected += (sender, e) => m_Connections.Add(e.Client);
            m_Listener.DataReceived += (sender, e) => m_Messages.Add(e.Data);
            // The listener starts before the device so the device's first connect can succeed.
            m_Listener.Start(port);

            SettingsFile = Path.Combine(Folder, "DeviceConfig.xml");
            using (var settings = new DeviceSettings(SettingsFile))
            {
                settings.Load();
                settings.Port = port;
                settings.Save();
            }

            m_Communication = new Communication(new ClientCommunicator(), new DeviceSettings(SettingsFile), interval, checkTime);
            // Started on a background thread because connecting blocks, and so the thread cannot
            // keep the test process alive.
            new Thread(m_Communication.Start) { IsBackground = true }.Start();
            WaitForConnection();
        }

        public string Folder { get; }

        public string SettingsFile { get; }

        public void WaitForConnection()
        {
            // Each call takes the next accepted connection and makes it the target of Send.
            Assert.True(m_Connections.TryTake(out m_Device, Timeout), "the device did not connect");
        }

        public void Send(string message)
        {
            m_Listener.Send(message, m_Device);
        }

        public string Receive()
        {
            Assert.True(m_Messages.TryTake(out var message, Timeout), "the device did not answer");
            return message;
        }

        public string Ask(string message)
        {
            Send(message);
            return Receive();
        }

        /// <summary>Sends a DeviceEndPointMessage and returns the device's answer</summary>
        public string AskEndPoint(string type, string address, int port, string message)
        {
            return Ask("DeviceEndPointMessage|" + JsonConvert.SerializeObject(new DeviceEndPointMessage
            {
                DeviceEndPointType = type,
                Address = address,
                Port = port,
                Message = message,
                Timeout = 5000,
                ReturnDeviceId = "Server1",
            }));
        }

        /// <summary>The answer the device gives to a DeviceEndPointMessage</summary>
        public static string Answer(string data, bool isError)
        {
            // isError prints as "True" or "False". For example, Answer("x", false) gives
            // "DeviceEndPointMessage|LabelPrinters|x|Server1|False".
            return "DeviceEndPointMessage|LabelPrinters|" + data + "|Server1|" + isError;
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "FenriZa" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free port. It is released at once, so it is only likely
            // to be free when used.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // The device is disposed first and the folder deleted last, once nothing here still
            // uses the settings file.
            m_Communication.Dispose();
            m_Listener.Stop();
            Directory.Delete(Folder, true);
        }
    }
}
