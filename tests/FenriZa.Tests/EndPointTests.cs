using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FenriZa.Device.Comms;
using Xunit;

namespace FenriZa.Tests
{
    public class EndPointTests
    {
        private static string ToBase64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        [Fact]
        public async Task NetworkPrinterJobSendsTheDecodedBytesToAddressAndPort()
        {
            var printer = new TcpListener(IPAddress.Loopback, 0);
            printer.Start();
            var received = Task.Run(() =>
            {
                using (var client = printer.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                {
                    // ReadToEnd returns only when the device closes the connection, so the job
                    // must end with a close.
                    return reader.ReadToEnd();
                }
            });

            using (var device = new DeviceHarness())
            {
                var port = ((IPEndPoint)printer.LocalEndpoint).Port;
                // The label is sent Base64-encoded, and the printer must receive the decoded text.
                Assert.Equal(DeviceHarness.Answer("", false), device.AskEndPoint("SocketNetworkPrinter", "127.0.0.1", port, ToBase64("^XA^FDLabel^FS^XZ")));
                Assert.Equal("^XA^FDLabel^FS^XZ", await received);
            }
            printer.Stop();
        }

        [Fact]
        public void LocalPrinterJobReachesTheSpoolerAndAnUnknownPrinterIsAnError()
        {
            // A new name per run means the spool folder holds only this job, which Single() below
            // requires.
            var printerName = "Label" + Guid.NewGuid().ToString("N");
            // Path.Combine throws when WINSPOOL_DIR is not set. The folder is named after the
            // printer the job is sent to.
            var spool = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("WINSPOOL_DIR"), printerName));

            using (var device = new DeviceHarness())
            {
                Assert.Equal(DeviceHarness.Answer("", false), device.AskEndPoint("LOCALPRINTER", printerName, 0, ToBase64("^XA^FDLocal^FS^XZ")));
                Assert.Equal("^XA^FDLocal^FS^XZ", File.ReadAllText(spool.GetFiles().Single().FullName));

                var answer = device.AskEndPoint("LOCALPRINTER", "NoSuchPrinter", 0, ToBase64("^XA^XZ"));
                // An error answer carries the text after the device id and ends with the flag
                // True.
                Assert.StartsWith("DeviceEndPointMessage|LabelPrinters|Printing: Cannot open printer [NoSuchPrinter]", answer);
                Assert.EndsWith("|True", answer);
            }
        }

        [Fact]
        public void LocalFileSystemSavesTheFileWithTheDateAndAnEmptyAddressIsAnError()
        {
            var folder = "/TMP/FENRIZA" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            using (var device = new DeviceHarness())
            {
                Assert.Equal(DeviceHarness.Answer("", false), device.AskEndPoint("LocalFileSystem", folder + "/F_{DATE}.txt", 0, ToBase64("file contents")));
                // The folder is upper case and the address ends in ".txt", yet the saved name is
                // expected to end in ".TXT". {DATE} becomes the local date as yyyyMMdd.
                var saved = Path.Combine(folder, "F_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".TXT");
                Assert.Equal("file contents", File.ReadAllText(saved));
                // The same name again overwrites the earlier file.
                Assert.Equal(DeviceHarness.Answer("", false), device.AskEndPoint("LocalFileSystem", folder + "/F_{DATE}.txt", 0, ToBase64("saved again")));
                Assert.Equal("saved again", File.ReadAllText(saved));

                // The type is matched whatever its case: "LocalFileSystem" and "LOCALFILESYSTEM"
                // both reach the file system end point.
                Assert.Equal(DeviceHarness.Answer("Saving File: Cannot save file, Address field is empty", true), device.AskEndPoint("LOCALFILESYSTEM", "", 0, ToBase64("x")));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void HttpRequestGetsWithoutMessagePostsWithMessageAndAnswersTheBody()
        {
            using (var farEnd = new HttpFarEnd())
            using (var device = new DeviceHarness())
            {
                // With no message the request is a GET. The far end answers "method:body", so the
                // body here is empty.
                Assert.Equal(DeviceHarness.Answer("GET:", false), device.AskEndPoint("HTTPRESPONSEREQUEST", farEnd.Url, 0, null));
                Assert.Equal(DeviceHarness.Answer("POST:{\"a\":1}", false), device.AskEndPoint("HTTPRESPONSEREQUEST", farEnd.Url, 0, "{\"a\":1}"));
            }
        }

        [Fact]
        public void TcpRequestAnswersTheReplyAndAClosedPortIsAnError()
        {
            var farEnd = new TcpListener(IPAddress.Loopback, 0);
            farEnd.Start();
            Task.Run(() =>
            {
                // Serves exactly the two requests that are expected to succeed. The third goes to
                // a port with no listener.
                for (var i = 0; i < 2; i++)
                {
                    using (var client = farEnd.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var buffer = new byte[8192];
                        // One Read of up to 8192 bytes takes the whole message. "ACK " is 4 bytes,
                        // so the 4091 x's end at byte 4094 and the two UTF-8 bytes of é sit at
                        // 4095 and 4096. The first 4096 bytes of the reply therefore end inside
                        // that character.
                        var reply = Encoding.UTF8.GetBytes("ACK " + Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            });

            using (var device = new DeviceHarness())
            {
                Assert.Equal(DeviceHarness.Answer("ACK héllo", false), device.AskEndPoint("TCPRESPONSEREQUEST", "127.0.0.1", ((IPEndPoint)farEnd.LocalEndpoint).Port, "héllo"));
                // A reply longer than one read, with a character across the reads
                var longMessage = new string('x', 4091) + "é" + new string('y', 1000);
                Assert.Equal(DeviceHarness.Answer("ACK " + longMessage, false), device.AskEndPoint("TCPRESPONSEREQUEST", "127.0.0.1", ((IPEndPoint)farEnd.LocalEndpoint).Port, longMessage));
                Assert.EndsWith("|True", device.AskEndPoint("TCPRESPONSEREQUEST", "127.0.0.1", DeviceHarness.FreePort(), "hello"));
            }
            farEnd.Stop();
        }

        [Fact]
        public void WebSocketRequestAnswersTheDevicesReply()
        {
            using (var device = new DeviceHarness())
            {
                Assert.Equal(DeviceHarness.Answer("Echo: HELLO DEVICE", false), device.AskEndPoint("WEBSOCKETRESPONSEREQUEST", "ws://127.0.0.1:18182", 0, "hello device"));

                // A message and a reply longer than one chunk, with a character across the reply's chunks
                var longMessage = new string('a', 4089) + "é" + new string('b', 1000);
                // "Echo: " is 6 bytes and É is two UTF-8 bytes, so with 4089 a's the character
                // takes bytes 4095 and 4096 of the reply. That puts it across a 4096-byte
                // boundary.
                Assert.Equal(DeviceHarness.Answer("Echo: " + longMessage.ToUpperInvariant(), false), device.AskEndPoint("WEBSOCKETRESPONSEREQUEST", "ws://127.0.0.1:18182", 0, longMessage));

                // An end point that never answers is an error once the message's Timeout has passed
                var silent = StartSilentWebSocket();
                Assert.StartsWith("DeviceEndPointMessage|LabelPrinters|Sending web socket message: ", device.AskEndPoint("WEBSOCKETRESPONSEREQUEST", "ws://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port, 0, "hello"));
                silent.Stop();
            }
        }

        [Fact]
        public void HttpClientQueuePostsTheDecodedMessageAndTheReadAnswersTheResponse()
        {
            using (var farEnd = new HttpFarEnd(500))
            using (var device = new DeviceHarness())
            {
                var port = new Uri(farEnd.Url).Port;
                // A read with nothing queued is an empty answer, not an error.
                Assert.Equal(DeviceHarness.Answer("", false), device.AskEndPoint("HTTPCLIENTQUEUEREAD", "", 0, null));

                Assert.Equal(DeviceHarness.Answer("", false), device.AskEndPoint("HTTPCLIENTQUEUESEND", "http://127.0.0.1", port, ToBase64("queued")));
                // The far end adds the body before its 500 ms delay, so it is visible before the
                // device's post completes.
                Assert.True(farEnd.Bodies.TryTake(out var body, DeviceHarness.Timeout));
                Assert.Equal("queued", body);
                Assert.Equal(DeviceHarness.Answer("POST:queued", false), ReadUntilAnswered(device, "HTTPCLIENTQUEUEREAD", 0));

                // A fourth send while three are still in progress waits for one of them
                for (var i = 0; i < 4; i++)
                {
                    // Written raw, without waiting for each answer, so all four are in flight
                    // together.
                    device.Send("DeviceEndPointMessage|{\"DeviceEndPointType\":\"HTTPCLIENTQUEUESEND\",\"Address\":\"http://127.0.0.1\",\"Port\":" + port + ",\"Message\":\"" + ToBase64("queued " + i) + "\",\"ReturnDeviceId\":\"Server1\"}");
                }
                for (var i = 0; i < 4; i++)
                {
                    Assert.Equal(DeviceHarness.Answer("", false), device.Receive());
                }
                // The "queued" body was taken out above, so the count covers only these four
                // posts.
                Assert.Equal(4, farEnd.Bodies.Count);

                // An error status is an error
                Assert.StartsWith("DeviceEndPointMessage|LabelPrinters|Sending http client queue send message: ", device.AskEndPoint("HTTPCLIENTQUEUESEND", "http://127.0.0.1", port, ToBase64("fail")));
            }
        }

        [Fact]
        public void TcpServerQueueOpensItsServerAndPassesBytesBothWays()
        {
            using (var device = new DeviceHarness())
            {
                var port = DeviceHarness.FreePort();
                var noClient = DeviceHarness.Answer("No client connected to the TCP server", true);

                // While its port is taken the server cannot open; it opens on a later message
                var taken = new TcpListener(IPAddress.Any, port);
                taken.Start();
                // While the port is held elsewhere the device answers as if no client were
                // connected.
                Assert.Equal(noClient, device.AskEndPoint("TCPSERVERQUEUESEND", "", port, ToBase64("to client")));
                taken.Stop();
                // The port is free now, but no client has connected yet.
                Assert.Equal(noClient, device.AskEndPoint("TCPSERVERQUEUESEND", "", port, ToBase64("to client")));

                // A second client once the first has gone
                for (var round = 0; round < 2; round++)
                {
                    using (var client = new TcpClient("127.0.0.1", port))
                    {
                        // A missing send then fails the read instead of blocking the test.
                        client.ReceiveTimeout = (int)DeviceHarness.Timeout.TotalMilliseconds;
                        var sent = "";
                        // Retries for up to about 5 seconds, since the device may not have taken
                        // the connection yet.
                        for (var i = 0; i < 50 && sent != DeviceHarness.Answer("", false); i++)
                        {
                            Thread.Sleep(100);
                            sent = device.AskEndPoint("TCPSERVERQUEUESEND", "", port, ToBase64("to client"));
                        }
                        var buffer = new byte[1024];
                        Assert.Equal("to client", Encoding.UTF8.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length)));

                        client.GetStream().Write(Encoding.UTF8.GetBytes("from client"), 0, 11);
                        // The read answers what the client sent as Base64.
                        Assert.Equal(DeviceHarness.Answer(ToBase64("from client"), false), ReadUntilAnswered(device, "TCPSERVERQUEUEREAD", port));
                    }
                    // Gives the device time to see the client go before expecting the no-client
                    // answer.
                    Thread.Sleep(500);
                    Assert.Equal(noClient, device.AskEndPoint("TCPSERVERQUEUESEND", "", port, ToBase64("to client")));
                }
            }
        }

        [Fact]
        public void ThreadManagerRefusesPastItsMaximum()
        {
            var threadManager = new ThreadManager(1);
            threadManager.Increase();
            Assert.True(threadManager.MaxThreadsReached);
            Assert.Throws<InvalidOperationException>(() => threadManager.Increase());
            threadManager.Decrease();
            // Two Decrease calls against one successful Increase must not throw.
            threadManager.Decrease();
            Assert.False(threadManager.MaxThreadsReached);
        }

        /// <summary>A WebSocket end point that takes the handshake, answers nothing and hangs up after 15 seconds</summary>
        private static TcpListener StartSilentWebSocket()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var reader = new StreamReader(client.GetStream());
                    var key = "";
                    for (var line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                    {
                        if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                            key = line.Substring(18).Trim();
                    }
                    // The accept value is the Base64 SHA-1 of the client's key joined to the fixed
                    // WebSocket GUID. Without it the client refuses the upgrade and the test would
                    // see a handshake error instead of a timeout.
                    var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                    client.GetStream().Write(response, 0, response.Length);
                    // Holds the connection open without sending a frame. The device's Timeout must
                    // run out inside these 15 seconds, or the hang-up would give the error
                    // instead.
                    Thread.Sleep(15000);
                }
            });
            return listener;
        }

        private static string ReadUntilAnswered(DeviceHarness device, string type, int port)
        {
            var answer = DeviceHarness.Answer("", false);
            // Polls up to 50 times, 100 ms apart, while the answer is empty. It returns the last
            // answer, which may still be empty.
            for (var i = 0; i < 50 && answer == DeviceHarness.Answer("", false); i++)
            {
                Thread.Sleep(100);
                answer = device.AskEndPoint(type, "", port, null);
            }
            return answer;
        }

        /// <summary>An HTTP end point that answers each request with its method and body after a delay, and a body "fail" with status 500</summary>
        private sealed class HttpFarEnd : IDisposable
        {
            private readonly HttpListener m_Listener = new HttpListener();

            public HttpFarEnd(int delay = 0)
            {
                // HttpListener needs an explicit port, and its prefixes must end with a slash.
                Url = "http://127.0.0.1:" + DeviceHarness.FreePort() + "/";
                m_Listener.Prefixes.Add(Url);
                m_Listener.Start();
                Task.Run(() =>
                {
                    while (m_Listener.IsListening)
                    {
                        var context = m_Listener.GetContext();
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        Bodies.Add(body);
                        Thread.Sleep(delay);
                        // The status must be set before anything is written to the output stream.
                        context.Response.StatusCode = body == "fail" ? 500 : 200;
                        var reply = Encoding.UTF8.GetBytes(context.Request.HttpMethod + ":" + body);
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                });
            }

            public string Url { get; }

            public BlockingCollection<string> Bodies { get; } = new BlockingCollection<string>();

            public void Dispose()
            {
                m_Listener.Close();
            }
        }
    }
}
