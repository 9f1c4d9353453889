namespace UltimateServerControl.Core.Commands.GlobalKeys
{
    [Attributes("removeglobalkey", CommandPacketType.RemoveGlobalKey, "Remove a global key")]
    public class RemoveGlobalKey(object plugin) : Command(plugin)
    {

        public override Result Execute(string[] args)
        {
            if (args.Length != 1) return BadCommand();

            var key = args[0];
            ZoneSystem.instance.GlobalKeyRemove(key, true);

            return Result.Successful("Removed " + key + " from Global Keys");
        }
    }
}
