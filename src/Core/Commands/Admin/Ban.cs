namespace UltimateServerControl.Core.Commands.Admin
{
    [Attributes("ban", CommandPacketType.Ban, "Bans a player from the server")]
    public class Ban(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 1)
                return BadCommand();

            var identifier = args[0];

            // Check if it's a steam ID
            if (ulong.TryParse(identifier, out var steamId))
            {
                ZNet.instance.m_bannedList.Add(identifier);
                return Result.Successful("Banned Steam ID: " + identifier);
            }

            // Otherwise treat as player name
            var peer = GetPlayerByName(identifier);
            if (peer != null)
            {
                ZNet.instance.Ban(identifier);
                return Result.Successful("Player " + identifier + " has been banned");
            }

            return PlayerNotFound(identifier);
        }
    }
}
