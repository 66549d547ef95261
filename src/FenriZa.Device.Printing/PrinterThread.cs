using System;
using FenriZa.Device.Common;
using Solnotec.Core.Communication.Interfaces;

namespace FenriZa.Device.Printing
{
	/// <summary>
	/// Prints each message to a network socket printer or a local spooled printer, chosen by
	/// DeviceEndPointType.
	/// </summary>
	public class PrinterThread : DeviceEndPointMessageThread
	{
		public PrinterThread(IClientCommunicator clientCommunicator, Action updateLastConnected, string deviceId)
		{
			m_ClientCommunicator = clientCommunicator ?? throw new ArgumentNullException("clientCommunicator");
			m_UpdateLastConnected = updateLastConnected ?? throw new ArgumentNullException("updateLastConnected");
			m_DeviceId = deviceId;
		}

		protected override void Process(Solnotec.PSES.Common.Json.DeviceEndPointMessage deviceEndPointMessage)
		{
			base.Process(deviceEndPointMessage);
			if (null != deviceEndPointMessage)
			{
				// The value is trimmed and upper-cased, so the DeviceConstants labels only match
				// if they are upper-case.
				switch (deviceEndPointMessage.DeviceEndPointType.Trim().ToUpperInvariant())
				{
					case DeviceConstants.SocketNetworkPrinter:
						PrinterHelper.Print(m_ClientCommunicator, deviceEndPointMessage, m_UpdateLastConnected, m_DeviceId, PrinterHelper.SendToNetworkPrinter);
						break;

					case DeviceConstants.LocalPrinter:
						PrinterHelper.Print(m_ClientCommunicator, deviceEndPointMessage, m_UpdateLastConnected, m_DeviceId, PrinterHelper.SendToLocalPrinter);
						break;

					default:
						s_Log.ErrorFormat("Unknown device end point type: [{0}]", deviceEndPointMessage.DeviceEndPointType);
						break;
				}
			}
		}

		private readonly IClientCommunicator m_ClientCommunicator;
		private readonly string m_DeviceId;
	}
}
