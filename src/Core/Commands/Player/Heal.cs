using UnityEngine;

namespace UltimateServerControl.Core.Commands.Player
{
    [Attributes("heal", CommandPacketType.Heal, "Heals a player")]
    public class Heal(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 2) return BadCommand();

            var player = GetPlayerByName(args[0]);
            if (player != null)
            {
                if (!float.TryParse(args[1], out var health))
                    return BadCommand();

                // Effect fx_creature_tamed
                CreateZdoFromPrefab("fx_creature_tamed", player.m_refPos, player.m_uid);

                ZRoutedRpc.instance.InvokeRoutedRPC(player.m_uid, player.m_characterID, "Heal", health, true);

                return Result.Successful(string.Format("Healed {0} for {1} health", args[0], health));
            }

            return PlayerNotFound(args[0]);
        }
    }
}
