using System.Linq;

namespace UltimateServerControl.Core.Commands.Admin
{
    [Attributes("banlist", CommandPacketType.BanList, "Shows the list of banned players", "bl")]
    public class BanList(object plugin) : Command(plugin)
    {

        public override Result Execute(string[] args)
        {
            var banList = ZNet.instance.m_bannedList.GetList().Aggregate("", (current, id) => current + "\n" + id);
            return Result.Successful("Ban list:" + banList);
        }
    }
}
