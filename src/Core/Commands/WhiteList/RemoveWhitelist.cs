namespace UltimateServerControl.Core.Commands.WhiteList
{
    [Attributes("removewhitelist", CommandPacketType.RemoveWhitelist, "Removes a player from the whitelist", "removewl")]
    public class RemoveWhitelist(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 1) return BadCommand();

            var name = args[0];
            ZNet.instance.m_permittedList.Remove(name);

            return Result.Successful("Removed " + name + " from whitelist");
        }
    }
}
