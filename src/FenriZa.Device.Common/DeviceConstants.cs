/*
 * Defines six constant uppercase strings that name device kinds: a socket network printer, a local
 * printer, a local file system, and TCP, HTTP and WebSocket request-response channels.
 */
using System;

namespace FenriZa.Device.Common
{
    public static class DeviceConstants
    {
        public const String SocketNetworkPrinter = "SOCKETNETWORKPRINTER";
        public const String LocalPrinter = "LOCALPRINTER";
        public const String LocalFileSystem = "LOCALFILESYSTEM";
        public const String TcpResponseRequest = "TCPRESPONSEREQUEST";
        public const String HttpResponseRequest = "HTTPRESPONSEREQUEST";
        public const String WebSocketResponseRequest = "WEBSOCKETRESPONSEREQUEST";

    }
}
