using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FenriZa.Client.Messages;
using FenriZa.Client.Messages.EventArguments;
using FenriZa.Device.Processor;
using Newtonsoft.Json;
using Solnotec.Core.Communication.Client;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.Core.Communication.Server;
using Solnotec.PSES.Common;
using Solnotec.PSES.Common.Entities;
using Solnotec.PSES.Common.Exceptions;
using Solnotec.PSES.Common.Json;
using Xunit;

namespace FenriZa.Tests
{
    public class MessagesTests
    {
        [Fact]
        public void ProcessMessagesRaisesScreenLayoutSkinAndCommandResultAndRefusesWrongSegments()
        {
            var processMessages = new ProcessMessages();
            ScreenLayoutEventArgs screen = null;
            SkinInformationEventArgs skin = null;
            CommandResultEventArgs command = null;
            processMessages.ScreenLayout += (sender, e) => screen = e;
            processMessages.SkinInformation += (sender, e) => skin = e;
            processMessages.CommandResult += (sender, e) => command = e;

            // Controls are split by `, fields by ~, lists by #, and table cells by ^. The button's
            // "exit" in lower case still maps to ControlAction.Exit. Its empty return-variable
            // field gives an empty list, and its empty table field gives a null Table.
            processMessages.ParseData("ScreenLayout|User|Grid~1~2~3~4~Orders~Confirm~Id#Qty~7~grdOrders~8~9~Id^Name#1^Tape#2^Ink~Id#Name~40#120`Button~0~5~1~1~Exit~exit~~2~btnExit~0~1~~~");
            Assert.Equal(ScreenType.User, screen.ScreenType);
            var grid = screen.Controls[0];
            Assert.Equal(("Grid", 1, 2, 3, 4, "Orders", ControlAction.Confirm, 7, "grdOrders", 8, 9),
                (grid.ItemType, grid.Column, grid.Row, grid.ColumnSpan, grid.RowSpan, grid.Text, grid.ControlAction, grid.StyleId, grid.Name, grid.ProcessId, grid.TabIndex));
            Assert.Equal(new[] { "Id", "Qty" }, grid.ReturnVariables);
            Assert.Equal(new[] { "Id", "Name" }, grid.Table.Columns);
            // The first table row holds the column names, and rows are read by those names.
            Assert.Equal(new[] { "Tape", "Ink" }, grid.Table.Rows.Select(row => row["Name"]));
            Assert.Equal(new[] { "Id", "Name" }, grid.ColumnHeaders);
            Assert.Equal(new[] { 40, 120 }, grid.ColumnWidths);
            var button = screen.Controls[1];
            Assert.Equal((ControlAction.Exit, 0), (button.ControlAction, button.ReturnVariables.Count));
            Assert.Null(button.Table);

            // Styles are split by |, each as id^name~value with pairs split by `.
            processMessages.ParseData("SkinInformation|1^Color~Red`Font~Arial|2^Size~12");
            Assert.Equal(new[] { 1, 2 }, skin.Styles.Select(style => style.StyleId));
            Assert.Equal(new[] { "Color=Red", "Font=Arial" }, skin.Styles[0].StyleItems.Select(item => item.Name + "=" + item.Value));

            processMessages.ParseData("CommandResult|{\"Result\":\"OK\",\"Devices\":[{\"DeviceId\":\"LabelPrinters\",\"DeviceType\":\"DeviceApp\"}],\"LoadedProcesses\":[\"P1\"]}");
            Assert.Equal(("OK", "LabelPrinters", "P1"), (command.CommandResultMessage.Result, command.CommandResultMessage.Devices.Single().DeviceId, command.CommandResultMessage.LoadedProcesses.Single()));

            // A type with the wrong number of segments is refused.
            Assert.Throws<MessageException>(() => processMessages.ParseData("Heartbeat|extra"));
            Assert.Throws<MessageException>(() => processMessages.ParseData("DeviceInformation|1|4"));
        }

        [Fact]
        public void SendCommandSendsTheCommandAsJsonToTheServer()
        {
            var received = new BlockingCollection<string>();
            var listener = StartListener(received, out var port);
            using (var client = new ClientCommunicator { ClientConnection = new ClientConnection { HostName = "127.0.0.1", Port = port } })
            {
                client.Start();
                var command = new CommandMessage { Command = "Reload", MonitorId = "M1", DeviceId = "LabelPrinters", Process = "Print" };
                SendMessages.SendCommand(client, command);

                Assert.True(received.TryTake(out var message, DeviceHarness.Timeout));
                // The listener hands on the text without its framing bytes.
                Assert.Equal("Command|" + JsonConvert.SerializeObject(command), message);
            }
            listener.Stop();
        }

        [Fact]
        public void ClientCommunicatorRaisesEachFramedMessageOnce()
        {
            var received = new BlockingCollection<string>();
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            using (var client = new ClientCommunicator { ClientConnection = new ClientConnection { HostName = "127.0.0.1", Port = ((IPEndPoint)server.LocalEndpoint).Port } })
            {
                client.DataReceived += (sender, e) => received.Add(e.Data);
                client.Start();
                using (var connection = server.AcceptTcpClient())
                {
                    WriteFrames(connection.GetStream());
                    AssertEachFrameOnce(received, "one", "two", "thré");
                }
            }
            server.Stop();
        }

        [Fact]
        public void ServerListenerRaisesEachFramedMessageOnce()
        {
            var received = new BlockingCollection<string>();
            var listener = StartListener(received, out var port);
            using (var connection = new TcpClient("127.0.0.1", port))
            {
                WriteFrames(connection.GetStream());
                AssertEachFrameOnce(received, "one", "two", "thré");
            }
            listener.Stop();
        }

        [Fact]
        public void ServerListenerRaisesAQuickBurstOnceEachAndInOrder()
        {
            var received = new BlockingCollection<string>();
            var port = DeviceHarness.FreePort();
            var listener = new ServerListener();
            listener.DataReceived += (sender, e) =>
            {
                // The server is still busy with the first message when the others come in
                if (e.Data == "label-0")
                    Thread.Sleep(1000);
                received.Add(e.Data);
            };
            listener.Start(port);
            var labels = Enumerable.Range(0, 50).Select(i => "label-" + i).ToArray();
            using (var connection = new TcpClient("127.0.0.1", port))
            {
                foreach (var label in labels)
                {
                    Write(connection.GetStream(), "\u0001" + label + "\u0002");
                    Thread.Sleep(1);
                }
                AssertEachFrameOnce(received, labels);
            }
            listener.Stop();
        }

        [Fact]
        public void ServerListenerStopsCleanlyWithAClientConnected()
        {
            var trace = new TraceLines();
            Trace.Listeners.Add(trace);
            // Repeated ten times because Stop racing a pending accept does not fail every run.
            for (var i = 0; i < 10; i++)
            {
                var connected = new ManualResetEventSlim();
                var port = DeviceHarness.FreePort();
                var listener = new ServerListener();
                listener.ClientConnected += (sender, e) => connected.Set();
                listener.Start(port);
                using (new TcpClient("127.0.0.1", port))
                {
                    Assert.True(connected.Wait(DeviceHarness.Timeout));
                    listener.Stop();
                }
            }
            // Leaves time for a late accept callback to write its trace.
            Thread.Sleep(500);
            Trace.Listeners.Remove(trace);

            // A failing AcceptCallback after Stop throws on and ends a program; the test host only keeps running
            Assert.DoesNotContain(trace.Lines, line => line.StartsWith("AcceptCallback", StringComparison.Ordinal));
        }

        [Fact]
        public void ServerListenerTellsClientsApartSendsToTheOneNamedAndSeesOneClose()
        {
            var clients = new ConcurrentDictionary<string, ITcpClientWrapper>();
            var lost = new BlockingCollection<ITcpClientWrapper>();
            var port = DeviceHarness.FreePort();
            var listener = new ServerListener();
            listener.DataReceived += (sender, e) => clients[e.Data] = e.Client;
            listener.LostConnection += (sender, e) => lost.Add(e.Client);
            listener.Start(port);
            using (var first = new TcpClient("127.0.0.1", port))
            using (var second = new TcpClient("127.0.0.1", port))
            {
                Write(first.GetStream(), "\u0001first\u0002");
                Write(second.GetStream(), "\u0001second\u0002");
                for (var i = 0; i < 100 && clients.Count < 2; i++)
                {
                    Thread.Sleep(50);
                }
                // Each handler call carries the wrapper of the connection that sent the data.
                Assert.NotSame(clients["first"], clients["second"]);

                listener.Send("to first", clients["first"]);
                var buffer = new byte[64];
                Assert.Equal("\u0001to first\u0002", Encoding.UTF8.GetString(buffer, 0, first.GetStream().Read(buffer, 0, buffer.Length)));
                // Waits so anything wrongly sent to the second client would have arrived.
                Thread.Sleep(200);
                Assert.Equal(0, second.Available);

                second.Close();
                Assert.True(lost.TryTake(out var closed, DeviceHarness.Timeout));
                // The wrapper reported lost is the same object that delivered the second client's
                // data.
                Assert.Same(clients["second"], closed);
            }
            listener.Stop();
        }

        [Fact]
        public void AConnectionWhoseMessageAHandlerCannotTakeIsReportedLost()
        {
            var lost = new ManualResetEventSlim();
            var port = DeviceHarness.FreePort();
            var listener = new ServerListener();
            // The thrown exception must end that connection as lost rather than escape.
            listener.DataReceived += (sender, e) => throw new InvalidOperationException(e.Data);
            listener.LostConnection += (sender, e) => lost.Set();
            listener.Start(port);
            using (var connection = new TcpClient("127.0.0.1", port))
            {
                Write(connection.GetStream(), "\u0001bad\u0002");
                Assert.True(lost.Wait(DeviceHarness.Timeout));
            }
            listener.Stop();

            // Reused for the client side of the same check.
            lost.Reset();
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            using (var client = new ClientCommunicator { ClientConnection = new ClientConnection { HostName = "127.0.0.1", Port = ((IPEndPoint)server.LocalEndpoint).Port } })
            {
                client.DataReceived += (sender, e) => throw new InvalidOperationException(e.Data);
                client.LostConnection += (sender, e) => lost.Set();
                client.Start();
                using (var connection = server.AcceptTcpClient())
                {
                    Write(connection.GetStream(), "\u0001bad\u0002");
                    Assert.True(lost.Wait(DeviceHarness.Timeout));
                }
            }
            server.Stop();
        }

        [Fact]
        public void DeviceManagerAddsUpdatesFindsFiltersAndRemoves()
        {
            // Never connected; the wrappers serve only as identities for Find.
            var firstClient = new TcpClientWrapper(new TcpClient());
            var secondClient = new TcpClientWrapper(new TcpClient());
            var printer = Device("Printer1", firstClient, 1);
            // DeviceManager is static and shared by every test, so it starts empty.
            DeviceManager.Clear();
            DeviceManager.Add(printer);
            // An id that differs only in case updates the existing device in place: its GridRows
            // becomes 2 and its client becomes secondClient.
            DeviceManager.Add(Device("PRINTER1", secondClient, 2));
            DeviceManager.Add(Device("Scanner1", firstClient, 3));

            Assert.Equal(2, DeviceManager.Filter(device => true).Count());
            Assert.Same(printer, DeviceManager.Find("printer1"));
            Assert.Equal(2, printer.GridRows);
            Assert.Same(printer, DeviceManager.Find(secondClient));
            Assert.Equal(new[] { "Scanner1" }, DeviceManager.Filter(device => device.GridRows > 2).Select(device => device.SubscriptionInformation.DeviceId));

            DeviceManager.Remove(printer);
            Assert.Null(DeviceManager.Find("Printer1"));
            DeviceManager.Clear();
            Assert.Empty(DeviceManager.Filter(device => true));
        }

        [Fact]
        public void Base64AndMessageItemsKeepTheirFormats()
        {
            Assert.Equal("Label|ünï~`#", Base64Encoding.FromBase64(Base64Encoding.ToBase64("Label|ünï~`#")));
            // Standard Base64 of the UTF-8 bytes.
            Assert.Equal("YWJj", Base64Encoding.ToBase64("abc"));

            Assert.Equal("a~1~b", new SegmentItem().MessageItem);
            // Null and empty items both become empty fields, joined by `.
            Assert.Equal("``1", new ItemItem().MessageItem);
            Assert.Equal("a#1#b", new SegmentListItem().MessageItem);
        }

        private static DeviceEntity Device(string deviceId, ITcpClientWrapper client, int gridRows)
        {
            return new DeviceEntity { SubscriptionInformation = new SubscriptionEntity { DeviceId = deviceId }, Client = client, GridRows = gridRows };
        }

        private static ServerListener StartListener(BlockingCollection<string> received, out int port)
        {
            port = DeviceHarness.FreePort();
            var listener = new ServerListener();
            listener.DataReceived += (sender, e) => received.Add(e.Data);
            listener.Start(port);
            return listener;
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            // Flushes so each write goes out on its own.
            stream.Flush();
        }

        /// <summary>Two framed messages in one write, then one message split across two writes inside a character</summary>
        private static void WriteFrames(Stream stream)
        {
            Write(stream, "\u0001one\u0002\u0001two\u0002");
            Thread.Sleep(200);
            // The frame is 7 bytes: 0x01, "thr", two bytes for é, then 0x02. Writing 5 first
            // therefore splits inside é.
            var split = Encoding.UTF8.GetBytes("\u0001thré\u0002");
            stream.Write(split, 0, 5);
            Thread.Sleep(200);
            stream.Write(split, 5, split.Length - 5);
        }

        private static void AssertEachFrameOnce(BlockingCollection<string> received, params string[] frames)
        {
            foreach (var expected in frames)
            {
                Assert.True(received.TryTake(out var message, DeviceHarness.Timeout));
                Assert.Equal(expected, message);
            }
            // Nothing more may arrive within 500 ms, so no frame is raised twice.
            Assert.False(received.TryTake(out _, TimeSpan.FromMilliseconds(500)));
        }

        private sealed class TraceLines : TraceListener
        {
            /// <summary>
            /// Trace writes can come from other threads, so the lines are kept in a concurrent
            /// queue.
            /// </summary>
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

            public override void Write(string message) => Lines.Enqueue(message);

            public override void WriteLine(string message) => Lines.Enqueue(message);
        }

        private sealed class SegmentItem : BaseSegmentMessageItem
        {
            protected override string BuildMessageItem() => BuildMessageItem("a", 1, "b");
        }

        private sealed class ItemItem : BaseItemMessageItem
        {
            protected override string BuildMessageItem() => BuildMessageItem(null, "", 1);
        }

        private sealed class SegmentListItem : BaseSegmentListMessageItem
        {
            protected override string BuildMessageItem() => BuildMessageItem("a", 1, "b");
        }
    }
}
