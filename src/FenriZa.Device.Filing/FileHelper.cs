/*
 * Decodes the base64 payload of a device end-point message and writes it to the path held in the
 * message's Address, after filling date and time placeholders from the local clock. The bytes
 * first go to a file in the temp folder, which is then moved over the target, replacing any
 * existing file. Once the arguments pass their checks, each branch calls updateLastConnected and
 * then sends a reply to the message's ReturnDeviceId. The reply carries an error flag and text
 * only for an empty address or a caught exception.
 */
using System;
using System.Globalization;
using System.IO;
using FenriZa.Client.Messages;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Device.Filing
{
	public static class FileHelper
	{
		public static void SaveToLocalFileSystem(IClientCommunicator clientCommunicator, DeviceEndPointMessage deviceEndPointMessage, 
			Action updateLastConnected, string deviceId, string tempFolder)
		{
			if (null == clientCommunicator)
				throw new ArgumentNullException("clientCommunicator");
			if (null == deviceEndPointMessage)
				throw new ArgumentNullException("deviceEndPointMessage");
			if (null == updateLastConnected)
				throw new ArgumentNullException("updateLastConnected");
			if (string.IsNullOrWhiteSpace(tempFolder))
				throw new ArgumentNullException("tempFolder");

			try
			{
				CreateFolder(tempFolder);

				if (!string.IsNullOrWhiteSpace(deviceEndPointMessage.Address))
				{
					// The whole path is upper-cased first so that the placeholders match in any
					// case, and the result is written back into the message; {DATE} becomes
					// yyyyMMdd and {TIME} becomes HHmmss, each from its own read of DateTime.Now.
					deviceEndPointMessage.Address = deviceEndPointMessage.Address.ToUpperInvariant()
						.Replace(DateTag, DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture))
						.Replace(TimeTag, DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture));
					CreateFolder(Path.GetDirectoryName(deviceEndPointMessage.Address));

					var fileContents = Convert.FromBase64String(deviceEndPointMessage.Message);
					// Only the target's file name is kept, so two targets with the same file name
					// in different folders share one temp path.
					var tempFile = string.Format(CultureInfo.InvariantCulture, @"{0}\{1}", tempFolder, Path.GetFileName(deviceEndPointMessage.Address));
					File.WriteAllBytes(tempFile, fileContents);
					// File.Move fails when the destination already exists, so any earlier file at
					// the target is removed first.
					if (File.Exists(deviceEndPointMessage.Address))
						File.Delete(deviceEndPointMessage.Address);
					File.Move(tempFile, deviceEndPointMessage.Address);

					updateLastConnected();
					// A success reply has empty text and a false error flag.
					SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId, string.Empty, deviceEndPointMessage.ReturnDeviceId, false);
				}
				else
				{
					var emessage = "Saving File: Cannot save file, Address field is empty";
					s_Log.Error(emessage);
					updateLastConnected();
					SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId, emessage, deviceEndPointMessage.ReturnDeviceId, true);
				}
			}
			catch (Exception ex)
			{
				// Decoding, IO and move failures all end here, and the exception message is sent
				// back with the error flag set.
				s_Log.Fatal("Saving file", ex);
				updateLastConnected();
				SendMessages.SendDeviceEndPointMessage(clientCommunicator, deviceId, "Saving file: " + ex.Message, deviceEndPointMessage.ReturnDeviceId, true);
			}
		}

		private static void CreateFolder(string folder)
		{
			if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder);
		}

		private const string DateTag = "{DATE}";
		private const string DateFormat = "yyyyMMdd";
		private const string TimeTag = "{TIME}";
		private const string TimeFormat = "HHmmss";

		private static readonly log4net.ILog s_Log = log4net.LogManager.GetLogger(
			System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
