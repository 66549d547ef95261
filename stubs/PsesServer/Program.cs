// Stand-in for the PSES server, which is not on these machines: not the real server, only
// the project's own ServerListener on a port. It prints each message the device sends and
// sends each line typed on its standard input to the connected device; it answers nothing itself.
using System;
using System.Globalization;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.Core.Communication.Server;

namespace PsesServer
{
    public static class Program
    {
        private static ITcpClientWrapper s_Device;

        /// <summary>Listens for the device</summary>
        /// <param name="args">Optional port, 18181 by default</param>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 18181;
            var listener = new ServerListener();
            listener.ClientConnected += (sender, e) => { s_Device = e.Client; Console.WriteLine("* device connected"); };
            listener.LostConnection += (sender, e) => Console.WriteLine("* device disconnected");
            listener.DataReceived += (sender, e) => Console.WriteLine("< " + e.Data);
            listener.Start(port);
            Console.WriteLine("* listening on port {0}; type a line to send it to the device", port);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (s_Device != null && s_Device.Connected)
                    listener.Send(line, s_Device);
                else
                    Console.WriteLine("* no device connected");
            }

            listener.Stop();
        }
    }
}
