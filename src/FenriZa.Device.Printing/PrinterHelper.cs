using System;
using System.ComponentModel;
using System.Globalization;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using FenriZa.Client.Messages;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Printing
{
	public static class PrinterHelper
	{
		/// <summary>
		/// Decodes Message from base64 and passes the bytes to sendToPrinter. Decode or print
		/// failures become an error reply instead of an exception.
		/// </summary>
		public static void Print(IClientCommunicator clientCommunicator, DeviceEndPointMessage deviceEndPointMessage,
			Action updateLastConnected, string deviceId, Action<DeviceEndPointMessage, byte[]> sendToPrinter)
		{
			if (null == clientCommunicator)
				throw new ArgumentNullException("clientCommunicator");
			if (null == deviceEndPointMessage)
				throw new ArgumentNullException("deviceEndPointMessage");
			if (null == updateLastConnected)
				throw new ArgumentNullException("updateLastConnected");
			if (null == sendToPrinter)
				throw new ArgumentNullException("sendToPrinter");

			try
			{
				sendToPrinter(deviceEndPointMessage, Convert.FromBase64String(deviceEndPointMessage.Message));

				updateLastConnected();
				SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId, string.Empty, deviceEndPointMessage.ReturnDeviceId, false);
			}
			catch (Exception ex)
			{
				s_Log.Fatal("Printing", ex);
				updateLastConnected();
				SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId, "Printing: " + ex.Message, deviceEndPointMessage.ReturnDeviceId, true);
			}
		}

		/// <summary>Sends the bytes raw to a network printer listening on Address:Port</summary>
		public static void SendToNetworkPrinter(DeviceEndPointMessage deviceEndPointMessage, byte[] data)
		{
			// Only raw bytes are written; nothing is read back from the printer.
			using (var client = new TcpClient(deviceEndPointMessage.Address, deviceEndPointMessage.Port))
			{
				client.SendTimeout = deviceEndPointMessage.Timeout;
				client.ReceiveTimeout = deviceEndPointMessage.Timeout;
				using (var stream = client.GetStream())
				{
					stream.Write(data, 0, data.Length);
				}
			}
		}

		/// <summary>Sends the bytes raw to the local printer named by Address through the spooler</summary>
		public static void SendToLocalPrinter(DeviceEndPointMessage deviceEndPointMessage, byte[] data)
		{
			// The order matters: StartDoc, StartPage, Write, EndPage. EndDocPrinter and
			// ClosePrinter run in finally, so a failed step still ends the job and releases the
			// handle.
			IntPtr printer;
			Check(OpenPrinter(deviceEndPointMessage.Address, out printer, IntPtr.Zero),
				string.Format(CultureInfo.InvariantCulture, "Cannot open printer [{0}]", deviceEndPointMessage.Address));
			try
			{
				// Level 1 takes the DocInfo layout, and StartDocPrinter returns 0 on failure. RAW
				// passes the bytes to the printer without translation.
				Check(0 != StartDocPrinter(printer, 1, new DocInfo { DocName = DocumentName, DataType = RawDataType }), "Cannot start document");
				try
				{
					Check(StartPagePrinter(printer), "Cannot start page");
					int written;
					// A partial write counts as a failure.
					Check(WritePrinter(printer, data, data.Length, out written) && written == data.Length, "Cannot write to printer");
					Check(EndPagePrinter(printer), "Cannot end page");
				}
				finally
				{
					EndDocPrinter(printer);
				}
			}
			finally
			{
				ClosePrinter(printer);
			}
		}

		/// <summary>
		/// Marshal.GetLastWin32Error reads the value saved by the last SetLastError P/Invoke. Check
		/// must therefore follow the call it checks, with no other such call in between.
		/// </summary>
		private static void Check(bool succeeded, string message)
		{
			if (!succeeded)
				throw new Win32Exception(Marshal.GetLastWin32Error(), message);
		}

		/// <summary>
		/// Field order and Unicode strings must match the native level-1 document info. OutputFile
		/// stays null.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private class DocInfo
		{
			public string DocName;
			public string OutputFile;
			public string DataType;
		}

		[DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool OpenPrinter(string printerName, out IntPtr printer, IntPtr defaults);

		[DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern int StartDocPrinter(IntPtr printer, int level, [In] DocInfo docInfo);

		[DllImport("winspool.drv", SetLastError = true)]
		private static extern bool StartPagePrinter(IntPtr printer);

		[DllImport("winspool.drv", SetLastError = true)]
		private static extern bool WritePrinter(IntPtr printer, byte[] data, int count, out int written);

		[DllImport("winspool.drv", SetLastError = true)]
		private static extern bool EndPagePrinter(IntPtr printer);

		[DllImport("winspool.drv", SetLastError = true)]
		private static extern bool EndDocPrinter(IntPtr printer);

		[DllImport("winspool.drv", SetLastError = true)]
		private static extern bool ClosePrinter(IntPtr printer);

		private const string DocumentName = "FenriZa Device Application";
		private const string RawDataType = "RAW";

		private static readonly log4net.ILog s_Log = log4net.LogManager.GetLogger(
			System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
