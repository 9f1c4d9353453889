using System.Collections.Generic;
using UltimateServerControl.Webhooks;

namespace UltimateServerControl.Core.Commands
{
    [Attributes("scanobject", CommandPacketType.ScanObject, "Scan for objects by prefab name")]
    public class ScanObject(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            if (args.Length != 1) return BadCommand();

            var quantityByCreator = new Dictionary<long, int>();
            var prefabHash = args[0].GetStableHashCode();

            foreach (var list in ZDOMan.instance.m_objectsBySector)
                if (list != null)
                    for (var index = 0; index < list.Count; ++index)
                    {
                        var zdo = list[index];
                        if (zdo.GetPrefab() == prefabHash)
                        {
                            var creatorId = zdo.GetLong(ZDOVars.s_creator);
                            if (creatorId != 0L)
                            {
                                if (!quantityByCreator.ContainsKey(creatorId)) quantityByCreator[creatorId] = 0;
                                ++quantityByCreator[creatorId];
                            }
                        }
                    }

            var text = args[0] + "'s:\n";
            if (quantityByCreator.Count == 0) return Result.Successful(text);

            foreach (var keyValuePair in quantityByCreator) text += $"Creator ID: {keyValuePair.Key} - Quantity: {keyValuePair.Value}\n";

            return Result.Successful(text);
        }
    }
}
