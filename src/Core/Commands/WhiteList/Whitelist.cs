using System.Linq;

namespace UltimateServerControl.Core.Commands.WhiteList
{
    [Attributes("whitelist", CommandPacketType.Whitelist, "Shows the list of whitelisted players")]
    public class Whitelist(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            var whiteList = ZNet.instance.m_permittedList.GetList().Aggregate("", (current, id) => current + "\n" + id);
            return Result.Successful("Whitelist:" + whiteList);
        }
    }
}
