using UnityEngine;

namespace UltimateServerControl.Core.Commands.Player
{
    [Attributes("damage", CommandPacketType.Damage, "Deals damage to a player")]
    public class Damage(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 2) return BadCommand();

            var player = GetPlayerByName(args[0]);
            if (player != null)
            {
                if (!int.TryParse(args[1], out var damage))
                    return BadCommand();

                var hitData = new HitData();
                hitData.m_damage.m_damage = damage;

                // Explosive visual effect
                CreateZdoFromPrefab("fx_shaman_fireball_expl", player.m_refPos, player.m_uid);

                // Apply the damage
                ZRoutedRpc.instance.InvokeRoutedRPC(player.m_uid, player.m_characterID, "Damage", hitData);

                return Result.Successful(damage == 999999 ? "Killed " + args[0] : $"Dealt {damage} damage to {args[0]}");
            }

            return PlayerNotFound(args[0]);
        }
    }
}
