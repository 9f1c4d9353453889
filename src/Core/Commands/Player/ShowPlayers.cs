using System.Collections.Generic;

namespace UltimateServerControl.Core.Commands.Player
{
    [Attributes("players", CommandPacketType.ShowPlayers, "Shows a list of players on the server", "list", "showplayers")]
    public class ShowPlayers(object locale) : Command(locale)
    {
        public override Result Execute(string[] args)
        {
            var list = new List<string>();
            foreach (var peer in ZNet.instance.m_peers)
            {
                var zDo = ZDOMan.instance.GetZDO(peer.m_characterID);
                if (zDo != null)
                {
                    var playerinfo =
                        "\n" + peer.m_playerName + " (" +
                        "Position: " + ((int)peer.m_refPos.x).ToString() + " " + ((int)peer.m_refPos.y).ToString() + " " + ((int)peer.m_refPos.z).ToString() +
                        "  Health: " + ((int)zDo.GetFloat("health")).ToString() + "/" + ((int)zDo.GetFloat("max_health")).ToString() +
                        "  SteamID: " + peer.m_socket.GetHostName() +
                        " CreatorID: " + zDo.GetLong("playerID", 0L).ToString() + ")";
                    list.Add(playerinfo);
                }
            }

            var text = "Players:\n" + string.Join("", list);
            return Result.Successful(text);
        }
    }
}
