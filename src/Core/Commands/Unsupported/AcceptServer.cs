namespace UltimateServerControl.Core.Commands.Unsupported
{
    [Attributes("acceptserver", CommandPacketType.AcceptServer, "Accept server connection")]
    public class AcceptServer(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            return Result.Successful("OK");
        }
    }
}
