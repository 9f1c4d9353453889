using UnityEngine;

namespace UltimateServerControl.Core.Commands.Events
{
    [Attributes("startevent", CommandPacketType.StartEvent, "Start a random event at specified coordinates")]
    public class StartEvent(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 4) return BadCommand();

            var eventName = args[0];
            var randomEvent = RandEventSystem.instance.GetEvent(eventName);
            if (randomEvent == null) return Result.Failed("Can't find event " + eventName);

            if (!int.TryParse(args[1], out var x) || !int.TryParse(args[2], out var y) || !int.TryParse(args[3], out var z))
                return BadCommand();

            var eventPosition = new Vector3(x, y, z);
            RandEventSystem.instance.SetRandomEventByName(args[0], eventPosition);

            return Result.Successful(string.Format("Event {0} started at: {1}", args[0], eventPosition));
        }
    }
}
