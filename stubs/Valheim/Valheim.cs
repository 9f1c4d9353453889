// Stand-in for Valheim's game classes (assembly_valheim) and Splatform: the members the plugin and the host stand-in
// call, with the world in memory. What would reach players (routed RPCs, HUD messages, chat, console output) is
// written to the console. The methods the plugin patches keep their names and parameter names and are not inlined.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Splatform;
using UnityEngine;

public static class StringExtensionMethods
{
    // The same hash for the same text in every process.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            var hash = 5381;
            foreach (var c in str) hash = hash * 33 ^ c;
            return hash;
        }
    }
}

public static class Version
{
    public static string GetVersionString() => "0.220.5";
}

public interface ISocket
{
    string GetHostName();
}

// A peer's connection; its host name is the player's Steam id.
public class ZSocket(string hostName) : ISocket
{
    public string GetHostName() => hostName;
}

public class ZRpc;

public class ZNetPeer
{
    public ZRpc m_rpc = new();
    public ISocket m_socket;
    public long m_uid;
    public string m_playerName = "";
    public ZDOID m_characterID;
    public Vector3 m_refPos;
}

public readonly record struct ZDOID(long UserID, uint ID)
{
    public static readonly ZDOID None = default;

    public override string ToString() => $"{UserID}:{ID}";
}

public class SyncedList
{
    private readonly List<string> m_list = new();

    public void Add(string s)
    {
        if (!m_list.Contains(s)) m_list.Add(s);
    }

    public void Remove(string s) => m_list.Remove(s);
    public List<string> GetList() => new(m_list);
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    public SyncedList m_adminList = new();
    public SyncedList m_bannedList = new();
    public SyncedList m_permittedList = new();
    public List<ZNetPeer> m_peers = new();
    public string m_worldName = "";

    private void Awake()
    {
        instance = this;
        // ZDOMan's update: objects sent for destruction leave the world.
        InvokeRepeating(nameof(UpdateNetTime), 1f, 1f);
    }

    private void UpdateNetTime() => ZDOMan.instance.SendDestroyed();

    public string GetWorldName() => m_worldName;

    public ZNetPeer GetPeer(ZRpc rpc) => m_peers.Find(p => p.m_rpc == rpc);

    public ZNetPeer GetPeerByPlayerName(string name) => m_peers.Find(p => p.m_playerName == name);

    // Bans the online player of that name by Steam id, else the name itself, and disconnects the player.
    public void Ban(string user)
    {
        var peer = GetPeerByPlayerName(user);
        m_bannedList.Add(peer?.m_socket.GetHostName() ?? user);
        if (peer == null) return;
        System.Console.WriteLine($"[ZNet] {user} is banned and disconnected");
        RPC_Disconnect(peer.m_rpc);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadWorld() => System.Console.WriteLine($"[ZNet] World {m_worldName} loaded");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveWorld(bool sync) => System.Console.WriteLine($"[ZNet] World {m_worldName} saved");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_CharacterID(ZRpc rpc, ZDOID characterID)
    {
        var peer = GetPeer(rpc);
        if (peer != null) peer.m_characterID = characterID;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Disconnect(ZRpc rpc)
    {
        var peer = GetPeer(rpc);
        if (peer == null) return;
        m_peers.Remove(peer);
        ZDOMan.instance.m_destroySendList.Add(peer.m_characterID);
        System.Console.WriteLine($"[ZNet] {peer.m_playerName} disconnected");
    }
}

public class ZDO
{
    public ZDOID m_uid;
    public Vector3 m_position;
    public Quaternion m_rotation = Quaternion.identity;
    public int m_prefab;
    public long m_owner;
    private readonly Dictionary<int, object> m_values = new();

    public int GetPrefab() => m_prefab;
    public Quaternion GetRotation() => m_rotation;
    public void SetOwner(long uid) => m_owner = uid;

    public void Set(string name, object value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, object value) => m_values[hash] = value;

    public float GetFloat(string name, float defaultValue = 0f) =>
        m_values.TryGetValue(name.GetStableHashCode(), out var v) ? Convert.ToSingle(v) : defaultValue;

    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);

    public long GetLong(int hash, long defaultValue = 0L) =>
        m_values.TryGetValue(hash, out var v) ? Convert.ToInt64(v) : defaultValue;
}

public class ZDOMan
{
    private const int Width = 512, ZoneSize = 64;

    public static readonly ZDOMan instance = new();

    // World objects by 64 m zone, as the game keeps them.
    public List<ZDO>[] m_objectsBySector = new List<ZDO>[Width * Width];
    public List<ZDOID> m_destroySendList = new();
    private uint m_nextUid = 1;

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        lock (this)
        {
            var zdo = new ZDO { m_uid = new ZDOID(1L, m_nextUid++), m_position = position, m_prefab = prefabHash };
            (m_objectsBySector[SectorIndex(position)] ??= new List<ZDO>()).Add(zdo);
            return zdo;
        }
    }

    public ZDO GetZDO(ZDOID id) => m_objectsBySector.Where(l => l != null).SelectMany(l => l).FirstOrDefault(z => z.m_uid == id);

    // Destroys the objects sent for destruction, on every peer and here.
    public void SendDestroyed()
    {
        lock (this)
        {
            if (m_destroySendList.Count == 0) return;
            var ids = m_destroySendList.ToHashSet();
            var removed = m_objectsBySector.Where(l => l != null).Sum(l => l.RemoveAll(z => ids.Contains(z.m_uid)));
            m_destroySendList.Clear();
            System.Console.WriteLine($"[ZDOMan] {removed} objects destroyed");
        }
    }

    private static int SectorIndex(Vector3 p)
    {
        int Zone(float v) => Math.Clamp((int)MathF.Floor(v / ZoneSize) + Width / 2, 0, Width - 1);
        return Zone(p.z) * Width + Zone(p.x);
    }
}

public static class ZDOVars
{
    public static readonly int s_creator = "creator".GetStableHashCode();
}

public class ZNetView : MonoBehaviour;

public class Character : MonoBehaviour;

public class Piece : MonoBehaviour;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();

        public float GetMaxDurability(int quality) =>
            m_shared.m_maxDurability + Math.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;

        public class SharedData
        {
            public string m_name = "";
            public int m_maxStackSize = 1;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
        }
    }
}

public class ZNetScene
{
    public static readonly ZNetScene instance = new();

    public List<GameObject> m_prefabs = new();

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
}

public class ObjectDB
{
    public static readonly ObjectDB instance = new();

    public List<GameObject> m_items = new();

    public GameObject GetItemPrefab(string name) => m_items.Find(p => p.name == name);
}

public class HitData
{
    public DamageTypes m_damage;

    public struct DamageTypes
    {
        public float m_damage;
    }

    public override string ToString() => $"HitData(damage {m_damage.m_damage})";
}

public class ZRoutedRpc
{
    public const long Everybody = 0L;

    public static readonly ZRoutedRpc instance = new();

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) =>
        InvokeRoutedRPC(targetPeerID, ZDOID.None, methodName, parameters);

    // Sent to the target peer; a ChatMessage to everybody also reaches this server's own chat.
    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        var target = targetPeerID == Everybody ? "everybody"
            : ZNet.instance.m_peers.Find(p => p.m_uid == targetPeerID)?.m_playerName ?? "unknown peer " + targetPeerID;
        System.Console.WriteLine($"[rpc] {methodName}({string.Join(", ", parameters)}) -> {target} {targetZDO}");
        if (targetPeerID == Everybody && methodName == "ChatMessage")
            Chat.instance.OnNewChatMessage(null, Everybody, (Vector3)parameters[0], (Talker.Type)(int)parameters[1],
                (UserInfo)parameters[2], (string)parameters[3]);
    }
}

public class MessageHud
{
    public static readonly MessageHud instance = new();

    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public void MessageAll(MessageType type, string text) => System.Console.WriteLine($"[hud {type}] {text}");
}

public class Talker
{
    public enum Type
    {
        Whisper,
        Normal,
        Shout,
        Ping
    }
}

public class UserInfo
{
    public string Name = "";
    public PlatformUserID UserId;

    public override string ToString() => Name;
}

public class Chat
{
    public static readonly Chat instance = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewChatMessage(GameObject go, long senderID, Vector3 pos, Talker.Type type, UserInfo sender, string text) =>
        System.Console.WriteLine($"[chat {type}] {sender.Name} {pos}: {text}");
}

public class EnvMan
{
    public static readonly EnvMan instance = new();

    public int m_day = 1;

    public int GetCurrentDay() => m_day;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTriggers(float oldDayFraction, float newDayFraction) =>
        System.Console.WriteLine($"[EnvMan] day {m_day}, time {oldDayFraction:F2} -> {newDayFraction:F2}");
}

public class Game
{
    public static readonly Game instance = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnApplicationQuit() => System.Console.WriteLine("[Game] Quitting");
}

public class RandomEvent
{
    public string m_name = "";
    public Vector3 m_pos;
}

public class RandEventSystem
{
    public static readonly RandEventSystem instance = new();

    public List<RandomEvent> m_events = new();
    public RandomEvent m_activeEvent;

    public RandomEvent GetEvent(string name) => m_events.Find(e => e.m_name == name);

    // A name no event has clears the active event.
    public void SetRandomEventByName(string name, Vector3 pos)
    {
        var randomEvent = GetEvent(name);
        m_activeEvent = randomEvent == null ? null : new RandomEvent { m_name = randomEvent.m_name, m_pos = pos };
        System.Console.WriteLine(m_activeEvent == null ? "[RandEventSystem] Event stopped" : $"[RandEventSystem] Event {name} at {pos}");
    }
}

public class ZoneSystem
{
    public static readonly ZoneSystem instance = new();

    private readonly List<string> m_globalKeys = new();

    public void GlobalKeyAdd(string name, bool canSaveToServerOptionKeys = true)
    {
        name = name.ToLowerInvariant();
        if (!m_globalKeys.Contains(name)) m_globalKeys.Add(name);
    }

    public void GlobalKeyRemove(string name, bool canSaveToServerOptionKeys = true) => m_globalKeys.Remove(name.ToLowerInvariant());

    public List<string> GetGlobalKeys() => new(m_globalKeys);
}

public class Localization
{
    public static readonly Localization instance = new();

    public Dictionary<string, string> m_translations = new();

    // "$item_wood" reads as its translation, when there is one.
    public string Localize(string text) =>
        text.StartsWith('$') && m_translations.TryGetValue(text[1..], out var translated) ? translated : text;
}

public class Terminal
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddString(string text) => System.Console.WriteLine("[console] " + text);
}

public class Console : Terminal
{
    public static readonly Console instance = new();

    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        var args = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (args.FirstOrDefault()?.ToLowerInvariant())
        {
            case "help":
                AddString("help - this list\ninfo - world, players and day\nsave - save the world");
                break;
            case "info":
                AddString($"World {ZNet.instance.GetWorldName()}, {ZNet.instance.m_peers.Count} players, day {EnvMan.instance.GetCurrentDay()}");
                break;
            case "save":
                ZNet.instance.SaveWorld(true);
                AddString("World saved");
                break;
            default:
                if (!silentFail) AddString("Unknown command " + text);
                break;
        }
    }
}

namespace Splatform
{
    public readonly record struct PlatformUserID(string Id)
    {
        public override string ToString() => Id ?? "";
    }
}
