namespace UltimateServerControl.Core.Commands.GlobalKeys
{
    [Attributes("showglobalkeys", CommandPacketType.ShowGlobalKeys, "Display all global keys", "globalkeys")]
    public class ShowGlobalKeys(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            var globals = ZoneSystem.instance.GetGlobalKeys();

            var keys = "";
            foreach (var key in globals) keys += "\n" + key;

            return Result.Successful("Global Keys:" + keys);
        }
    }
}
