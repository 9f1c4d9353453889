using System.Collections.Generic;

namespace UltimateServerControl.Core.Commands.Player
{
    [Attributes("players", CommandPacketType.ShowPlayers, "Shows a list of players on the server", "list", "showplayers")]
    public class ShowPlayers(object plugin) : Command(plugin)
    {
        public override Result Execute(string[] args)
        {
            var list = new List<string>();
            foreach (var peer in ZNet.instance.m_peers)
            {
                var zdo = ZDOMan.instance.GetZDO(peer.m_characterID);
                if (zdo != null)
                {
                    var playerInfo =
                        "\n" + peer.m_playerName + " (" +
                        "Position: " + (int)peer.m_refPos.x + " " + (int)peer.m_refPos.y + " " + (int)peer.m_refPos.z +
                        "  Health: " + (int)zdo.GetFloat("health") + "/" + (int)zdo.GetFloat("max_health") +
                        "  SteamID: " + peer.m_socket.GetHostName() +
                        " CreatorID: " + zdo.GetLong("playerID", 0L) + ")";
                    list.Add(playerInfo);
                }
            }

            var text = "Players:\n" + string.Join("", list);
            return Result.Successful(text);
        }
    }
}
