using UnityEngine;

namespace UltimateServerControl.Core.Commands.Events
{
    [Attributes("stopevent", CommandPacketType.StopEvent, "Stop the currently running event")]
    public class StopEvent(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            var eventName = RandEventSystem.instance.m_activeEvent?.m_name ?? "Unknown";
            RandEventSystem.instance.SetRandomEventByName("stopEvent", Vector3.zero);
            return Result.Successful("Latest Event stopped (" + eventName + ")");
        }
    }
}
