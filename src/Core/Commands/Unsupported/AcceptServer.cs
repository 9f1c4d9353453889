namespace UltimateServerControl.Core.Commands.Unsupported
{
    [Attributes("acceptserver", CommandPacketType.AcceptServer, "Accept server connection")]
    public class AcceptServer(object locale) : Command(locale)
    {
        public override Result Execute(string[] args)
        {
            return Result.Successful("OK");
        }
    }
}
