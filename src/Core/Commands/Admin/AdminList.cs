using System.Linq;

namespace UltimateServerControl.Core.Commands.Admin
{
    [Attributes("adminlist", CommandPacketType.AdminList, "Display all admin Steam IDs")]
    public class AdminList(object plugin) : Command(plugin)
    {

        public override Result Execute(string[] args)
        {
            var adminList = ZNet.instance.m_adminList.GetList().Aggregate("", (current, id) => current + "\n" + id);
            return Result.Successful("Adminlist:" + adminList);
        }
    }
}
