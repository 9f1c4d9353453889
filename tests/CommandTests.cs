using System.Linq;
using UltimateServerControl.Core.Commands;
using UnityEngine;
using Xunit;
using static Tests.World;

namespace Tests;

// Each command through the Registry the plugin's Awake built, against the stand-in world.
public class CommandTests
{
    private static ZDO[] Objects(string prefab) =>
        ZDOMan.instance.m_objectsBySector.Where(l => l != null).SelectMany(l => l).Where(z => z.GetPrefab() == prefab.GetStableHashCode()).ToArray();

    private static void Fails(string command, params string[] args) => Assert.False(Run(command, args).Success);

    [Fact]
    public void Help_lists_commands_with_aliases_and_details_one()
    {
        var list = Run("help").Message;
        Assert.Contains("players: Shows a list of players on the server", list);
        Assert.Contains("Aliases: list, showplayers", list);
        Assert.DoesNotContain("\nlist:", list);
        Assert.Contains("Command: banlist", Run("help", "bl").Message);
        Fails("help", "nosuchcommand");
    }

    [Fact]
    public void Registry_runs_by_name_alias_and_numeric_id()
    {
        Assert.Equal("OK", Run("acceptserver").Message);
        Assert.Equal("OK", Run("ACCEPTSERVER").Message);
        Assert.Equal("OK", Run(((int)CommandPacketType.AcceptServer).ToString()).Message);
        Assert.StartsWith("Players:", Run("list").Message);
        Assert.StartsWith("Players:", World.Registry.Run(CommandPacketType.ShowPlayers, []).Message);
        Fails("nosuchcommand");
        Fails("999");
        Fails(" ");
    }

    [Fact]
    public void Wrong_arguments_answer_bad_command()
    {
        foreach (var (command, args) in new[] { ("addadmin", 0), ("ban", 2), ("bansteamid", 0), ("addwhitelist", 0), ("removewhitelist", 0),
                     ("addglobalkey", 0), ("removeglobalkey", 0), ("say", 0), ("startevent", 3), ("position", 0), ("teleport", 3),
                     ("heal", 1), ("damage", 1), ("give", 3), ("spawn", 5), ("scanobject", 0), ("removeobjects", 1), ("rcon", 0), ("leave", 0) })
            Assert.StartsWith("Bad command", Run(command, Enumerable.Repeat("1", args).ToArray()).Message);
        Assert.StartsWith("Bad command", Run("teleport", "Bob", "x", "1", "2").Message);
        Assert.StartsWith("Bad command", Run("heal", "Bob", "lots").Message);
        Assert.StartsWith("Bad command", Run("give", "Bob", "Wood", "many", "1").Message);
        Assert.StartsWith("Bad command", Run("spawn", "Boar", "1", "2", "3", "many", "1").Message);
        Assert.StartsWith("Bad command", Run("removeobjects", "wood_wall", "someone").Message);
    }

    [Fact]
    public void Addadmin_then_adminlist_shows_it()
    {
        Assert.True(Run("addadmin", "76561198000000042").Success);
        Assert.Contains("\n76561198000000042", Run("adminlist").Message);
    }

    [Fact]
    public void Ban_by_steam_id_or_online_name()
    {
        Assert.True(Run("ban", "76561198000000666").Success);
        Host.Run("join Eve 76561198000000777");
        Assert.True(Run("ban", "Eve").Success);
        var banned = ZNet.instance.m_bannedList.GetList();
        Assert.Contains("76561198000000666", banned);
        Assert.Contains("76561198000000777", banned);
        Assert.Equal("Player not found: Nobody", Run("ban", "Nobody").Message);
    }

    [Fact]
    public void Bansteamid_then_banlist_by_alias()
    {
        Assert.True(Run("bansteamid", "76561198000000555").Success);
        Assert.Contains("\n76561198000000555", Run("bl").Message);
    }

    [Fact]
    public void Whitelist_add_show_remove()
    {
        Run("addwl", "Alice");
        Assert.Contains("\nAlice", Run("whitelist").Message);
        Run("removewhitelist", "Alice");
        Assert.DoesNotContain("Alice", Run("whitelist").Message);
    }

    [Fact]
    public void Global_keys_add_show_remove()
    {
        Run("addglobalkey", "defeated_eikthyr");
        Assert.Contains("\ndefeated_eikthyr", Run("globalkeys").Message);
        Run("removeglobalkey", "defeated_eikthyr");
        Assert.DoesNotContain("defeated_eikthyr", Run("showglobalkeys").Message);
    }

    [Fact]
    public void Say_shows_a_centre_message_to_everybody()
    {
        var mark = Mark;
        Assert.True(Run("say", "Server", "restarts", "soon").Success);
        Assert.Contains("[hud Center] Server restarts soon", Since(mark));
        Assert.Equal("Message cannot be empty", Run("say", "").Message);
    }

    [Fact]
    public void Saychat_shouts_under_the_server_prefix_name()
    {
        var mark = Mark;
        Assert.True(Run("chat", "Web", "Admin", "hello").Success);
        Assert.Contains("[chat Shout] Server (0.00, 0.00, 0.00): Web Admin hello", Since(mark));
        Assert.Equal("At least 3 parameters (Source, Name, Message) are required", Run("saychat", "Web", "Admin").Message);
    }

    [Fact]
    public void Startevent_and_stopevent()
    {
        Assert.True(Run("startevent", "foresttrolls", "10", "20", "30").Success);
        Assert.Equal("foresttrolls", RandEventSystem.instance.m_activeEvent.m_name);
        Assert.Equal("Latest Event stopped (foresttrolls)", Run("stopevent").Message);
        Assert.Null(RandEventSystem.instance.m_activeEvent);
        Assert.Equal("Can't find event nosuchevent", Run("startevent", "nosuchevent", "1", "2", "3").Message);
    }

    [Fact]
    public void Players_and_position()
    {
        Assert.Contains("\nBob (Position: 10 30 -20  Health: 100/100  SteamID: 76561198000000001 CreatorID: ", Run("showplayers").Message);
        Assert.Equal("Bob Position: 10 30 -20", Run("pos", "Bob").Message);
        Assert.Equal("Player not found: Nobody", Run("position", "Nobody").Message);
    }

    [Fact]
    public void Teleport_heal_and_damage_reach_the_player()
    {
        var mark = Mark;
        Assert.True(Run("tp", "Bob", "100", "40", "200").Success);
        Assert.True(Run("heal", "Bob", "25").Success);
        Assert.Equal("Dealt 30 damage to Bob", Run("damage", "Bob", "30").Message);
        var output = Since(mark);
        Assert.Contains("[rpc] RPC_TeleportTo((100.00, 40.00, 200.00), (0.00000, 0.00000, 0.00000, 1.00000), True) -> Bob", output);
        Assert.Contains("[rpc] Heal(25, True) -> Bob", output);
        Assert.Contains("[rpc] Damage(HitData(damage 30)) -> Bob", output);
        foreach (var command in new[] { "tp Nobody 1 2 3", "heal Nobody 1", "damage Nobody 1" })
            Assert.Equal("Player not found: Nobody", Run(command.Split()[0], command.Split()[1..]).Message);
    }

    [Fact]
    public void Give_stacks_stackable_items_and_counts_out_others()
    {
        Assert.Equal("Gave 30 Wood to Bob", Run("give", "Bob", "Wood", "30", "1").Message);
        Assert.Equal(30f, Assert.Single(Objects("Wood")).GetFloat("stack"));
        Run("give", "Bob", "SwordIron", "3", "2");
        Assert.Equal(3, Objects("SwordIron").Length);
        Assert.All(Objects("SwordIron"), z => Assert.Equal(150f, z.GetFloat("durability")));
        Assert.Equal("Cannot get prefab: Nothing", Run("give", "Bob", "Nothing", "1", "1").Message);
        Assert.Equal("Player not found: Nobody", Run("give", "Nobody", "Wood", "1", "1").Message);
    }

    [Fact]
    public void Spawn_creatures_at_a_position_with_level()
    {
        Assert.Equal("Spawned 3 Boar at (50.00, 30.00, 50.00)", Run("spawn", "Boar", "50", "30", "50", "3", "2").Message);
        var boars = Objects("Boar");
        Assert.Equal(3, boars.Length);
        Assert.All(boars, z => Assert.Equal(2f, z.GetFloat("level")));
        Assert.All(boars, z => Assert.InRange(z.m_position.x, 46f, 54f));
        Assert.Equal("Cannot get prefab: Nothing", Run("spawn", "Nothing", "1", "2", "3", "1", "1").Message);
    }

    [Fact]
    public void Scanobject_then_removeobjects_by_creator_and_for_all()
    {
        Host.Run("join Builder 76561198000000888");
        Host.Run("build Builder wood_wall");
        Host.Run("build Builder wood_wall");
        Host.Run("build Bob wood_wall");
        var builder = ZDOMan.instance.GetZDO(ZNet.instance.GetPeerByPlayerName("Builder").m_characterID).GetLong("playerID");
        Assert.Contains($"Creator ID: {builder} - Quantity: 2\n", Run("scanobject", "wood_wall").Message);

        Assert.EndsWith("Removed total 2 objects", Run("removeobjects", "wood_wall", builder.ToString()).Message);
        Until(() => Objects("wood_wall").Length == 1);
        Assert.EndsWith("Removed total 1 objects", Run("removeobjects", "wood_wall", "0").Message);
        Until(() => Objects("wood_wall").Length == 0);
        Assert.Equal("wood_wall's:\n", Run("scanobject", "wood_wall").Message);
    }

    [Fact]
    public void Rcon_answers_what_the_console_printed_and_leave_runs_a_command()
    {
        Assert.Equal("Command: info\n\nResult:\nWorld Dedicated, " + ZNet.instance.m_peers.Count + " players, day " + EnvMan.instance.GetCurrentDay() + "\n",
            Run("rcon", "info").Message);
        var mark = Mark;
        Assert.True(Run("leave", "save").Success);
        Assert.Contains("[ZNet] World Dedicated saved", Since(mark));
    }
}
