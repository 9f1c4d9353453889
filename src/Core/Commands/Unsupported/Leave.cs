namespace UltimateServerControl.Core.Commands.Unsupported
{
    [Attributes("leave", CommandPacketType.LEAVE, "Leave the server with a custom command")]
    public class Leave(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length < 1)
                return BadCommand();

            var result = "Unknown";

            // Join all args into the command string, like "Say Hello World"
            var commandString = string.Join(" ", args);

            var console = Console.instance;
            console.TryRunCommand(commandString, false, true);

            return Result.Successful("Command executed. Result:\n" + (string.IsNullOrWhiteSpace(result) ? "Unknown" : result));
        }
    }
}
