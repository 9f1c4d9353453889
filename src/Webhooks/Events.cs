/*
 * Reports server and player activity to the configured webhooks by patching game methods and
 * calling Discord.Send with a small string dictionary whose keys match the field presets and
 * template tokens used there. Server start, save and stop send the world name and version; chat
 * pings and shouts, character-ID and disconnect RPCs, and the day-fraction trigger cover the
 * player and day events. Join and leave share the static joinedPlayers set, so a leave is only
 * reported for a peer whose join was reported first, and a second character ID from the same peer
 * is reported as a death.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UltimateServerControl.FakePlayer;

namespace UltimateServerControl.Webhooks;

/// <summary>Harmony patches that report game events through Discord.Send.</summary>
[HarmonyPatch]
public class Events
{
  private static readonly Core.EventWatcher watcher = new();

  [HarmonyPatch(typeof(ZNet), "LoadWorld")]
  internal class LoadWorld
  {
    private static void Postfix()
    {
      Discord.Send(WebhookEvents.ServerStart, new Dictionary<string, string>
      {
        ["ServerName"] = ZNet.instance?.GetWorldName()   ?? "Unknown",
        ["Version"]    = Version.GetVersionString()
      });
      // Runs after the ServerStart send is queued; Send returns at once because posting happens on
      // a background task.
      watcher.Activate();
    }
  }

  [HarmonyPatch(typeof(ZNet), "SaveWorld")]
  internal class SaveWorld
  {
    private static void Postfix()
    {
      Discord.Send(WebhookEvents.ServerSave, new Dictionary<string, string>
      {
        ["ServerName"] = ZNet.instance?.GetWorldName()  ?? "Unknown",
        ["Version"]    = Version.GetVersionString()
      });
    }
  }

  [HarmonyPatch(typeof(Game), "OnApplicationQuit")]
  internal class StopServer
  {
    private static void Postfix()
    {
      Discord.Send(WebhookEvents.ServerStop, new Dictionary<string, string>
      {
        ["ServerName"] = ZNet.instance?.GetWorldName()  ?? "Unknown",
        ["Version"]    = Version.GetVersionString()
      });
    }
  }

  [HarmonyPatch(typeof(Chat), "OnNewChatMessage")]
  internal class OnNewChatMessage
  {
    private static void Prefix(ref Vector3 pos, ref Talker.Type type, ref UserInfo sender, ref string text)
    {
      string playerName = sender.Name;
      if (string.IsNullOrEmpty(playerName))
        return;

      // The location uses one decimal per axis, so a ping at (12.345, 30, -4.06) sends "12.3,
      // 30.0, -4.1".
      if (type == Talker.Type.Ping)
      {
        // Ping messages carry the player's position; reported as their own event.
        Discord.Send(WebhookEvents.PlayerPing, new Dictionary<string, string>
        {
          ["PlayerName"] = playerName,
          ["Location"]   = $"{pos.x:F1}, {pos.y:F1}, {pos.z:F1}"
        });
      }
      else if (type == Talker.Type.Shout)
      {
        // Shouts from fake players, or from senders without a user id, are only
        // forwarded when the SayChatWebhook config is enabled.
        bool isFromFakePlayer = sender != null
            && FakePlayerAPI.GetPlayerCount() > 0
            && FakePlayerAPI.GetAllPlayers().Select(fake => fake?.UserInfo.UserId).Contains(sender.UserId);

        // Both cases forward the shout only when SayChatWebhook is exactly true; a null config
        // counts as off.
        if (isFromFakePlayer
            || (sender != null && string.IsNullOrEmpty(sender.UserId.ToString())))
        {
          if (Core.Config.SayChatWebhook?.Value != true)
            return;
        }

        // Server label prefix is gated through the webhook instance config —
        // default off, enable per-instance to show the group's ServerPrefixText.
        var cfg = WebhookConfigs.Get(1);
        string source = (cfg != null && cfg.ShowServerPrefix?.Value == true)
          ? (cfg.ServerPrefixText?.Value ?? "")
          : "";

        Discord.Send(WebhookEvents.PlayerShout, new Dictionary<string, string>
        {
          ["Source"]        = source,
          ["PlayerName"]    = playerName,
          ["Message"]       = text,
          ["MessageSource"] = ""  // reserved
        });
      }
    }
  }

  [HarmonyPatch(typeof(ZNet), "RPC_CharacterID")]
  internal class RPC_CharacterID
  {
    /// <summary>
    /// Keyed by the socket host name and shared with RPC_Disconnect, which removes entries so that
    /// a peer who reconnects is reported as joining again.
    /// </summary>
    public static HashSet<string> joinedPlayers = new();

    private static void Postfix(ZRpc rpc, ZDOID characterID)
    {
      ZNetPeer peer = ZNet.instance.GetPeer(rpc);
      if (peer == null) return;

      string steamName = peer.m_socket.GetHostName();
      // HashSet.Add returns false for a name already present, which is how a repeat character ID
      // is told apart from the first one.
      if (joinedPlayers.Add(steamName))
      {
        Discord.Send(WebhookEvents.PlayerJoin, new Dictionary<string, string>
        {
          ["PlayerName"] = peer.m_playerName,
          ["SteamId"]    = steamName
        });
      }
      else
      {
        // A zero character ID is skipped, so it is not counted as a death.
        if (peer.m_characterID.ID == 0)
          return;

        // A new character ID from a peer that already joined is reported as a death.
        Discord.Send(WebhookEvents.PlayerDeath, new Dictionary<string, string>
        {
          ["PlayerName"] = peer.m_playerName,
          ["KillerName"] = "Unknown"
        });
      }
    }
  }

  [HarmonyPatch(typeof(ZNet), "RPC_Disconnect")]
  internal class RPC_Disconnect
  {
    private static void Prefix(ZRpc rpc)
    {
      ZNetPeer peer = ZNet.instance.GetPeer(rpc);
      if (peer == null || peer.m_uid == 0) return;

      // Remove returns false for peers never added, so no leave is sent without a matching join.
      if (RPC_CharacterID.joinedPlayers.Remove(peer.m_socket.GetHostName()))
      {
        Discord.Send(WebhookEvents.PlayerLeave, new Dictionary<string, string>
        {
          ["PlayerName"] = peer.m_playerName,
          ["SteamId"]    = peer.m_socket?.GetHostName() ?? "Unknown"
        });
      }
    }
  }

  [HarmonyPatch(typeof(EnvMan), "UpdateTriggers")]
  internal class OnNewDay
  {
    private static void Postfix(float oldDayFraction, float newDayFraction)
    {
      if (EnvMan.instance != null)
      {
        // Fires only when one update crosses the 0.25 point, for example old 0.24 and new 0.26.
        // Old 0.25 or new 0.25 does not match either strict bound.
        if (oldDayFraction > 0.2 && oldDayFraction < 0.25 && newDayFraction > 0.25 && newDayFraction < 0.3)
        {
            Discord.Send(WebhookEvents.NewDayNumber, new Dictionary<string, string>
            {
            ["Day"] = EnvMan.instance.GetCurrentDay().ToString()
            });
        }
      }
    }
  }
}
