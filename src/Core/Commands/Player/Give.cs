using UnityEngine;

namespace UltimateServerControl.Core.Commands.Player
{
    [Attributes("give", CommandPacketType.Give, "Gives an item to a player")]
    public class Give(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 4) return BadCommand();

            var player = GetPlayerByName(args[0]);
            if (player != null)
            {
                var prefab = args[1];
                if (!int.TryParse(args[2], out var amount) || !int.TryParse(args[3], out var quality))
                    return BadCommand();

                var prefabType = ObjectDB.instance.GetItemPrefab(prefab);
                if (prefabType && prefabType.GetComponent<ItemDrop>())
                {
                    var zdo = ZDOMan.instance.GetZDO(player.m_characterID);
                    // Spawn position near player
                    var pos = zdo.m_position - zdo.GetRotation() * zdo.m_position.normalized * 2f;

                    // Effect fx_creature_tamed
                    CreateZdoFromPrefab("fx_creature_tamed", pos + Vector3.up * 2, player.m_uid);

                    // Spawn item(s)
                    var maxStack = prefabType.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize;
                    if (maxStack > 1)
                    {
                        var z = CreateZdoFromPrefab(prefab, pos + Vector3.up * 2);
                        if (z != null)
                        {
                            z.Set("stack", amount);
                            z.Set("quality", quality);
                            z.Set("durability", prefabType.GetComponent<ItemDrop>().m_itemData.GetMaxDurability(quality));
                        }
                    }
                    else
                    {
                        for (var i = 0; i < amount; i++)
                        {
                            // spread items around the player so they don't overlap
                            var x = Random.Range(-1f, 1f);
                            var z = Random.Range(-1f, 1f);
                            var item = CreateZdoFromPrefab(prefab, pos + Vector3.left * x + Vector3.forward * z + Vector3.up);
                            if (item != null)
                            {
                                item.Set("stack", 1);
                                item.Set("quality", quality);
                                item.Set("durability", prefabType.GetComponent<ItemDrop>().m_itemData.GetMaxDurability(quality));
                            }
                        }
                    }

                    var name = Localization.instance.Localize(prefabType.GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
                    return Result.Successful(string.Format("Gave {0} {1} to {2}", amount, name, args[0]));
                }

                return Result.Failed("Cannot get prefab: " + prefab);
            }

            return PlayerNotFound(args[0]);
        }
    }
}
