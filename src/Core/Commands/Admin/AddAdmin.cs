namespace UltimateServerControl.Core.Commands.Admin
{
    [Attributes("addadmin", CommandPacketType.AddAdminList, "Add a Steam ID to the admin list")]
    public class AddAdmin(object plugin) : Command(plugin)
    {

        public override Result Execute(string[] args)
        {
            if (args.Length != 1) return BadCommand();

            var key = args[0];
            ZNet.instance.m_adminList.Add(key);

            return Result.Successful("Added " + key + " to Adminlist");
        }
    }
}
