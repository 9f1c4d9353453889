// Stand-in for the Valheim dedicated server with BepInEx's chainloader: builds a small world, loads the plugin as the
// chainloader does, loads the world, then plays one game happening a line from standard input (see README).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using Splatform;
using UltimateServerControl;
using UnityEngine;

public static class Host
{
    private static long _nextUid = 1000;

    public static UltimateServerControlPlugin Plugin { get; private set; }

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config"));
        string line;
        while ((line = System.Console.ReadLine()) != null)
            Run(line);
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(string configPath)
    {
        Paths.ConfigPath = Path.GetFullPath(configPath);
        BuildWorld();
        System.Console.WriteLine("[BepInEx] Loading UltimateServerControl");
        Plugin = new GameObject("BepInEx_Manager").AddComponent<UltimateServerControlPlugin>();
        lock (MonoBehaviour.MainThread) ZNet.instance.LoadWorld();
    }

    private static void BuildWorld()
    {
        new GameObject("_NetworkManager").AddComponent<ZNet>().m_worldName = "Dedicated";
        Item("Wood", "$item_wood", "Wood", 50);
        Item("SwordIron", "$item_sword_iron", "Iron sword", 1);
        Prefab<Character>("Boar");
        Prefab<Piece>("wood_wall");
        Prefab<ZNetView>("fx_creature_tamed");
        Prefab<ZNetView>("fx_shaman_fireball_expl");
        foreach (var name in new[] { "army_eikthyr", "foresttrolls", "skeletons" })
            RandEventSystem.instance.m_events.Add(new RandomEvent { m_name = name });
    }

    private static GameObject Prefab<T>(string name) where T : Component, new()
    {
        var prefab = new GameObject(name);
        prefab.AddComponent<ZNetView>();
        prefab.AddComponent<T>();
        ZNetScene.instance.m_prefabs.Add(prefab);
        return prefab;
    }

    private static void Item(string name, string token, string translation, int maxStack)
    {
        var prefab = Prefab<ItemDrop>(name);
        var shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = token;
        shared.m_maxStackSize = maxStack;
        ObjectDB.instance.m_items.Add(prefab);
        Localization.instance.m_translations[token[1..]] = translation;
    }

    // One game happening, done as the game does it, through the methods the plugin patches.
    public static void Run(string line)
    {
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return;
        if (a[0] == "wait")
        {
            Thread.Sleep(TimeSpan.FromSeconds(double.Parse(a[1])));
            return;
        }

        lock (MonoBehaviour.MainThread)
        {
            var znet = ZNet.instance;
            var peer = a.Length > 1 ? znet.GetPeerByPlayerName(a[1]) : null;
            if (peer == null && a[0] is "die" or "leave" or "shout" or "ping" or "build")
            {
                System.Console.WriteLine("[Host] No player " + line);
                return;
            }
            switch (a[0])
            {
                case "join":
                    peer = new ZNetPeer { m_uid = ++_nextUid, m_playerName = a[1], m_socket = new ZSocket(a[2]), m_refPos = new Vector3(10f, 30f, -20f) };
                    znet.m_peers.Add(peer);
                    System.Console.WriteLine($"[ZNet] {a[1]} connected ({a[2]})");
                    SpawnCharacter(peer, _nextUid * 7919);
                    break;
                case "die":
                    var playerID = ZDOMan.instance.GetZDO(peer.m_characterID).GetLong("playerID");
                    ZDOMan.instance.m_destroySendList.Add(peer.m_characterID);
                    SpawnCharacter(peer, playerID);
                    break;
                case "leave":
                    znet.RPC_Disconnect(peer.m_rpc);
                    break;
                case "shout":
                    ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "ChatMessage", peer.m_refPos, (int)Talker.Type.Shout, User(peer), string.Join(" ", a.Skip(2)));
                    break;
                case "ping":
                    var pos = new Vector3(float.Parse(a[2]), float.Parse(a[3]), float.Parse(a[4]));
                    ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "ChatMessage", pos, (int)Talker.Type.Ping, User(peer), "");
                    break;
                case "build":
                    var piece = ZDOMan.instance.CreateNewZDO(peer.m_refPos + Vector3.forward * 2f, a[2].GetStableHashCode());
                    piece.Set(ZDOVars.s_creator, ZDOMan.instance.GetZDO(peer.m_characterID).GetLong("playerID"));
                    System.Console.WriteLine($"[ZDOMan] {a[1]} built {a[2]}");
                    break;
                case "save":
                    znet.SaveWorld(true);
                    break;
                case "newday":
                    EnvMan.instance.m_day++;
                    EnvMan.instance.UpdateTriggers(0.24f, 0.26f);
                    break;
                case "quit":
                    Game.instance.OnApplicationQuit();
                    UnityEngine.Object.Destroy(Plugin.gameObject);
                    Thread.Sleep(2000); // the game takes a moment to shut down
                    Environment.Exit(0);
                    break;
                default:
                    System.Console.WriteLine("[Host] Unknown line: " + line);
                    break;
            }
        }
    }

    // The peer's character: a player object, then its id sent to the server.
    private static void SpawnCharacter(ZNetPeer peer, long playerID)
    {
        var character = ZDOMan.instance.CreateNewZDO(peer.m_refPos, "Player".GetStableHashCode());
        character.Set("health", 100f);
        character.Set("max_health", 100f);
        character.Set("playerID", playerID);
        character.SetOwner(peer.m_uid);
        ZNet.instance.RPC_CharacterID(peer.m_rpc, character.m_uid);
    }

    private static UserInfo User(ZNetPeer peer) =>
        new() { Name = peer.m_playerName, UserId = new PlatformUserID("Steam_" + peer.m_socket.GetHostName()) };
}
