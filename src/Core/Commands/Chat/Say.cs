using UnityEngine;

namespace UltimateServerControl.Core.Commands.Chat
{
    [Attributes("say", CommandPacketType.Say, "Broadcasts a message to all players")]
    public class Say(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length < 1) return BadCommand();

            var msg = string.Join(" ", args);
            if (string.IsNullOrEmpty(msg))
                return Result.Failed("Message cannot be empty");

            MessageHud.instance.MessageAll(MessageHud.MessageType.Center, msg);

            return Result.Successful("Message sent successfully");
        }
    }
}
