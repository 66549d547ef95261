using Solnotec.PSES.Common;

namespace FenriZa.Client.Messages
{
    public class ServerMessageHelper : MessageHelperBase
    {
        public string BuildMessage(ServerMessages serverMessages, params object[] messageValues)
        {
            // The enum member's name, not its number, identifies the message.
            return base.BuildMessage(serverMessages.ToString(), messageValues);
        }
    }
}
