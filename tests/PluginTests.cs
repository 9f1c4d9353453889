using System;
using System.IO;
using System.Linq;
using System.Threading;
using UltimateServerControl.Core.Commands;
using UltimateServerControl.Webhooks;
using Xunit;
using static Tests.World;
using Config = UltimateServerControl.Core.Config;

namespace Tests;

public class PluginTests
{
    [Fact]
    public void Start_writes_every_config_section()
    {
        var text = File.ReadAllText(ConfigFile);
        Assert.Contains("[01 - General Settings]", text);
        Assert.Contains("03 - Seconds Between Requests = 1", text);
        Assert.Contains("[02 - Webhook Settings]", text);
        foreach (var set in new[] { 1, 2 })
        {
            Assert.Contains($"[03.0{set} - Discord Webhook {set}]", text);
            foreach (var (ev, index) in Enum.GetValues<WebhookEvents>().Select((ev, index) => (ev, index)).Skip(1))
                Assert.Contains($"[03.0{set}.{index:D2} - Discord Webhook {set} - Event {ev}]", text);
        }
        Assert.Contains("07 - Events = ServerSave, PlayerJoin", text);
    }

    [Fact]
    public void Editing_the_config_reloads_it_and_warns_once_of_a_malformed_url()
    {
        var text = File.ReadAllText(ConfigFile);
        var url = WebhookConfigs.Get(2)!.WebhookURL;
        var good = url.Value;
        var mark = Mark;
        lock (UnityEngine.MonoBehaviour.MainThread)
            File.WriteAllText(ConfigFile, text.Replace(good, "https://example.com/hook"));
        Until(() => url.Value == "https://example.com/hook");
        Thread.Sleep(500);
        Assert.Equal(1, Count("Webhook 2 Webhook URL is malformed", mark));
        url.Value = good;
    }

    [Fact]
    public void Remote_command_runs_once_and_its_response_is_posted()
    {
        var mark = Mark;
        var id = Server.Queue(ServerId, (int)CommandPacketType.Say, ["remote", "hello"]);
        Until(() => Server.Responses.Any(r => r.ID == id), 15);
        var response = Server.Responses.Single(r => r.ID == id);
        Assert.Equal(4, response.Status);
        Assert.Equal("Message sent successfully", response.Result);

        Server.Queue(ServerId, (int)CommandPacketType.Say, ["remote", "hello"], id);
        Thread.Sleep(6500);
        Assert.Equal(1, Count("[hud Center] remote hello", mark));
        Assert.Single(Server.Responses, r => r.ID == id);
    }

    [Fact]
    public void Unknown_server_and_rejected_key_warn_once()
    {
        var mark = Mark;
        var unknown = Guid.NewGuid().ToString();
        Config.Servers!.Value = unknown + "," + ServerId;
        Until(() => Count($"USC API returned 404 for server {unknown}", mark) > 0);
        var answered = Server.Queue(ServerId, (int)CommandPacketType.AcceptServer, []);
        Until(() => Server.Responses.Any(r => r.ID == answered), 15);
        Assert.Equal(1, Count($"USC API returned 404 for server {unknown}", mark));

        Config.Servers.Value = ServerId;
        Config.ApiKey!.Value = "wrong-key";
        var id = Server.Queue(ServerId, (int)CommandPacketType.AcceptServer, []);
        Thread.Sleep(6500);
        Config.ApiKey.Value = ApiKey;
        Assert.Equal(1, Count($"USC API rejected (auth) for server {ServerId}", mark));
        Assert.DoesNotContain(Server.Responses, r => r.ID == id);
    }
}
