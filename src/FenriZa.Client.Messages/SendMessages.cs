using Newtonsoft.Json;
using System;
using Solnotec.Core.Communication.Interfaces;
using Solnotec.PSES.Common;
using Solnotec.PSES.Common.Json;

namespace FenriZa.Client.Messages
{
    /// <summary>
    /// Static helpers that build a named server message and send it through the given communicator.
    /// </summary>
    public static class SendMessages
    {
        private static readonly ServerMessageHelper s_ServerMessageHelper = new ServerMessageHelper();

        public static void SendSubscriptionInformation(IClientCommunicator clientCommunicator, string deviceType, string deviceId, string licenceCode, string version)
        {
            // Checked up front so a null communicator fails with ArgumentNullException, not a
            // NullReferenceException.
            if (clientCommunicator == null)
            {
                throw new ArgumentNullException("clientCommunicator");
            }

            // Values go to BuildMessage in this order, so reordering the arguments changes the
            // built message.
            clientCommunicator.Send(s_ServerMessageHelper.BuildMessage(ServerMessages.SubscriptionInformation, deviceType, deviceId, licenceCode, version));
        }

        public static void SendHeartbeat(IClientCommunicator clientCommunicator, string deviceId)
        {
            if (clientCommunicator == null)
            {
                throw new ArgumentNullException("clientCommunicator");
            }

            clientCommunicator.Send(s_ServerMessageHelper.BuildMessage(ServerMessages.Heartbeat, deviceId));
        }

        public static void SendStartProcess(IClientCommunicator clientCommunicator, string deviceId)
        {
            if (clientCommunicator == null)
            {
                throw new ArgumentNullException("clientCommunicator");
            }

            clientCommunicator.Send(s_ServerMessageHelper.BuildMessage(ServerMessages.StartProcess, deviceId));
        }

        public static void SendCommand(IClientCommunicator clientCommunicator, CommandMessage commandMessage)
        {
            if (clientCommunicator == null)
            {
                throw new ArgumentNullException("clientCommunicator");
            }

            // Only this method checks its payload; the string arguments of the others may be null.
            if (commandMessage == null)
            {
                throw new ArgumentNullException("commandMessage");
            }

            // The command is serialized to JSON first, so it goes as one string value.
            clientCommunicator.Send(s_ServerMessageHelper.BuildMessage(ServerMessages.Command, JsonConvert.SerializeObject(commandMessage)));
        }

        public static void SendDeviceEndPointMessage(IClientCommunicator clientCommunicator, string deviceId, string data, string returnDeviceId, bool isError)
        {
            if (clientCommunicator == null)
            {
                throw new ArgumentNullException("clientCommunicator");
            }

            clientCommunicator.Send(s_ServerMessageHelper.BuildMessage(ServerMessages.DeviceEndPointMessage, deviceId, data, returnDeviceId, isError));
        }
    }
}
