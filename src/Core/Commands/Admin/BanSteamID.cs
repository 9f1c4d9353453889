namespace UltimateServerControl.Core.Commands.Admin
{
    [Attributes("bansteamid", CommandPacketType.BanSteamID, "Ban a player by Steam ID")]
    public class BanSteamID(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 1) return BadCommand();

            ZNet.instance.m_bannedList.Add(args[0]);
            return Result.Successful("Player with Steam ID " + args[0] + " has been banned");
        }
    }
}
