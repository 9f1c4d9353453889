using System.Collections.Generic;
using System.Linq;
using UltimateServerControl.Webhooks;
using UnityEngine;

namespace UltimateServerControl.Core.Commands
{
    [Attributes("removeobjects", CommandPacketType.RemoveObjects, "Remove objects by prefab name and creator ID")]
    public class RemoveObjects(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 2) return BadCommand();

            var message = string.Empty;
            var prefabHash = args[0].GetStableHashCode();
            long CreatorID;
            if (!long.TryParse(args[1], out CreatorID))
                return BadCommand();

            var zdos = new List<ZDO>();
            foreach (var list in ZDOMan.instance.m_objectsBySector)
                if (list != null)
                    for (var index = 0; index < list.Count; ++index)
                    {
                        var zdo = list[index];
                        if (zdo.GetPrefab() == prefabHash) zdos.Add(zdo);
                    }

            if (CreatorID != 0L)
            {
                message = $"Removing Objects With name {args[0]} for player (creator id) {CreatorID}:\n";
                zdos = zdos.Where(zdo => zdo.GetLong(ZDOVars.s_creator) == CreatorID).ToList();
            }
            else
            {
                message = $"Removing Objects With name {args[0]} for ALL PLAYERS\n";
            }

            zdos.ForEach(z => ZDOMan.instance.m_destroySendList.Add(z.m_uid));
            message += $"Removed total {zdos.Count} objects";

            return Result.Successful(message);
        }
    }
}
