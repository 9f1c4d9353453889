namespace UltimateServerControl.Core.Commands.GlobalKeys
{
    [Attributes("addglobalkey", CommandPacketType.AddGlobalKey, "Add a global key")]
    public class AddGlobalKey(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 1) return BadCommand();

            var key = args[0];
            ZoneSystem.instance.GlobalKeyAdd(key, true);

            return Result.Successful("Added " + key + " to Global Keys");
        }
    }
}
