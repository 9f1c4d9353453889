using UnityEngine;

namespace UltimateServerControl.Core.Commands.Player
{
    [Attributes("teleport", CommandPacketType.Teleport, "Teleports a player to a location", "tp")]
    public class Teleport(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 4) return BadCommand();

            var player = GetPlayerByName(args[0]);
            if (player != null)
            {
                if (!int.TryParse(args[1], out var x) || !int.TryParse(args[2], out var y) || !int.TryParse(args[3], out var z))
                    return BadCommand();

                ZRoutedRpc.instance.InvokeRoutedRPC(player.m_uid, player.m_characterID, "RPC_TeleportTo",
                    new Vector3(x, y, z), Quaternion.identity, true);
                return Result.Successful("Player " + args[0] + " teleported to " + args[1] + " " + args[2] + " " + args[3]);
            }

            return PlayerNotFound(args[0]);
        }
    }
}
