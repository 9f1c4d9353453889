using System.Linq;
using UltimateServerControl.FakePlayer;
using UltimateServerControl.Webhooks;
using UnityEngine;

namespace UltimateServerControl.Core.Commands.Chat
{
    [Attributes("saychat", CommandPacketType.SayChat, "Send a message to the chat", "chat")]
    public class SayChat(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            var chatMessage = string.Empty;
            var source = "";
            var name = "";
            var steamID = "";

            if (args.Length >= 3)
            {
                source = args[0] == "None" ? "" : args[0];
                name = args[1] == "None" ? "" : args[1];
                chatMessage = args[2];

                if (args.Length >= 4) steamID = args[3];
            }
            else
            {
                return Result.Failed("At least 3 parameters (Source, Name, Message) are required");
            }

            if (string.IsNullOrEmpty(chatMessage))
                return Result.Failed("Message cannot be empty");

            var formattedMessage = "";
            if (!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(name))
                formattedMessage = source + " " + name + " " + chatMessage;
            else if (!string.IsNullOrEmpty(name) && string.IsNullOrEmpty(source))
                formattedMessage = name + " " + chatMessage;
            else if (!string.IsNullOrEmpty(source) && string.IsNullOrEmpty(name))
                formattedMessage = source + " " + chatMessage;
            else
                formattedMessage = chatMessage;

            SendMessageToGame(formattedMessage);

            return Result.Successful("Message sent successfully");
        }

        private void SendMessageToGame(string chatMessage)
        {
            // If there are fake players available, use one of them instead of a generic player
            if (FakePlayerAPI.GetPlayerCount() > 0)
            {
                var fakePlayer = FakePlayerAPI.GetAllPlayers().FirstOrDefault();
                if (fakePlayer != null)
                {
                    ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "ChatMessage", Vector3.zero, (int)Talker.Type.Shout, fakePlayer.UserInfo, chatMessage);
                    return;
                }
            }

            // If no fake players or failed to get one, create a generic player
            var userInfo = new UserInfo();

            var servercfg = WebhookConfigs.Get(1);
            if (servercfg != null && servercfg.ServerPrefixText != null && !string.IsNullOrEmpty(servercfg.ServerPrefixText.Value))
                userInfo.Name = servercfg.ServerPrefixText.Value;
            userInfo.UserId = new Splatform.PlatformUserID(""); // Empty ID

            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "ChatMessage", Vector3.zero, (int)Talker.Type.Shout, userInfo, chatMessage);
        }
    }
}
