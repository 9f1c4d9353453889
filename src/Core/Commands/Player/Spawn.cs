using System;
using UnityEngine;

namespace UltimateServerControl.Core.Commands.Player
{
    [Attributes("spawn", CommandPacketType.Spawn, "Spawns objects or creatures in the world")]
    public class Spawn(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 6) return BadCommand();

            var prefabName = args[0];
            if (!int.TryParse(args[1], out var x) || !int.TryParse(args[2], out var y) || !int.TryParse(args[3], out var z)
                || !int.TryParse(args[4], out var amount) || !int.TryParse(args[5], out var level))
                return BadCommand();

            var spawnPosition = new Vector3(x, y, z);
            var prefabType = ZNetScene.instance.GetPrefab(prefabName);
            if (!prefabType) return Result.Failed("Cannot get prefab: " + prefabName);

            // Attempt to spawn if it's an item, character, or piece
            if (prefabType.GetComponent<ZNetView>()
                && (prefabType.GetComponent<ItemDrop>()
                    || prefabType.GetComponent<Character>()
                    || prefabType.GetComponent<Piece>()))
            {
                for (var i = 0; i < amount; i++)
                {
                    // spread spawns around the position so they don't overlap
                    var xx = UnityEngine.Random.Range(-3f, 3f);
                    var zz = UnityEngine.Random.Range(-3f, 3f);
                    var zdo = CreateZdoFromPrefab(prefabName, spawnPosition + Vector3.left * xx + Vector3.forward * zz + Vector3.up);
                    if (prefabType.GetComponent<ItemDrop>()) zdo.Set("quality", level);
                    if (prefabType.GetComponent<Character>()) zdo.Set("level", level);
                }

                return Result.Successful(string.Format("Spawned {0} {1} at {2}", amount, prefabName, spawnPosition));
            }

            return Result.Failed("Error spawning object");
        }
    }
}
