/*
 * Routes each end-point message received by the thread according to its DeviceEndPointType. Only
 * LOCALFILESYSTEM is handled, by passing the message to FileHelper with the communicator,
 * callback, device id and temp folder captured at construction. Any other type is logged and not
 * processed further.
 */
using System;
using FenriZa.Device.Common;
using Solnotec.Core.Communication.Interfaces;

namespace FenriZa.Device.Filing
{
	public class FileThread : DeviceEndPointMessageThread
	{
		public FileThread(IClientCommunicator clientCommunicator, Action updateLastConnected, string deviceId, string tempFolder)
		{
			m_ClientCommunicator = clientCommunicator ?? throw new ArgumentNullException("clientCommunicator");
			m_UpdateLastConnected = updateLastConnected ?? throw new ArgumentNullException("updateLastConnected");
			if (string.IsNullOrWhiteSpace(tempFolder))
				throw new ArgumentNullException("tempFolder");

			// deviceId is not checked, unlike the other arguments, and is passed unchanged into
			// every reply.
			m_DeviceId = deviceId;
			m_TempFolder = tempFolder;
		}

		public FileThread(IClientCommunicator clientCommunicator, Action updateLastConnected, string deviceId)
			: this(clientCommunicator, updateLastConnected, deviceId, @"C:\FenriZa\Device Application\Temp")
		{
		}

		protected override void Process(Solnotec.PSES.Common.Json.DeviceEndPointMessage deviceEndPointMessage)
		{
			// The base processing runs before the null check.
			base.Process(deviceEndPointMessage);
			if (null != deviceEndPointMessage)
			{
				// The comparison ignores case and surrounding whitespace, so " localFileSystem "
				// selects the file branch.
				switch (deviceEndPointMessage.DeviceEndPointType.Trim().ToUpperInvariant())
				{
					case "LOCALFILESYSTEM":
						FileHelper.SaveToLocalFileSystem(m_ClientCommunicator, deviceEndPointMessage, m_UpdateLastConnected, m_DeviceId, m_TempFolder);
						break;

					default:
						s_Log.ErrorFormat("Unknown device end point type: [{0}]", deviceEndPointMessage.DeviceEndPointType);
						break;
				}
			}
		}

		private readonly IClientCommunicator m_ClientCommunicator;
		private readonly string m_DeviceId;
		private readonly string m_TempFolder;
	}
}
