using UnityEngine;

namespace UltimateServerControl.Core.Commands.Player
{
    [Attributes("position", CommandPacketType.Position, "Shows the position of a player", "pos")]
    public class Position(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 1) return BadCommand();

            var player = GetPlayerByName(args[0]);
            if (player != null)
            {
                var pos = player.m_refPos;
                return Result.Successful(string.Format("{0} Position: {1} {2} {3}", args[0], (int)pos.x, (int)pos.y, (int)pos.z));
            }

            return PlayerNotFound(args[0]);
        }
    }
}
