namespace UltimateServerControl.Core.Commands.WhiteList
{
    [Attributes("addwhitelist", CommandPacketType.AddWhitelist, "Adds a player to the whitelist", "addwl")]
    public class AddWhitelist(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 1) return BadCommand();

            var name = args[0];
            ZNet.instance.m_permittedList.Add(name);

            return Result.Successful("Added " + name + " to whitelist");
        }
    }
}
