using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UltimateServerControl.FakePlayer;
using UltimateServerControl.Webhooks;
using Xunit;
using static Tests.World;
using Config = UltimateServerControl.Core.Config;

namespace Tests;

// Game events through the patched game methods, as posts arriving at the Discord stand-in.
public class WebhookTests
{
    [Fact]
    public void Server_start_save_and_stop()
    {
        Until(() => Posts("/api/webhooks/1/start").Any(p => (string)p.Message["content"] == "🟢 **Server started**"));
        var hook = Hook("server");
        Host.Run("save");
        Assert.Equal("💾 **World saved**", Content(hook));
        Game.instance.OnApplicationQuit();
        Assert.Equal("🔴 **Server stopped**", Content(hook, 2));
    }

    [Fact]
    public void Player_join_death_and_leave()
    {
        var hook = Hook("players");
        Host.Run("join Dave 76561198000000999");
        Assert.Equal("👋 **Dave joined the server**", Content(hook));
        Host.Run("die Dave");
        Assert.Equal("💀 **Dave died**", Content(hook, 2));
        Host.Run("leave Dave");
        Assert.Equal("👋 **Dave left the server**", Content(hook, 3));
    }

    [Fact]
    public void Player_shout_and_ping()
    {
        var hook = Hook("shout");
        Host.Run("shout Bob hello @everyone");
        Assert.Equal("📢 ** Bob hello @\u200Beveryone**", Content(hook));
        Host.Run("ping Bob 1.5 2 -3");
        Assert.Equal("📍 **Bob pinged 1.5, 2.0, -3.0**", Content(hook, 2));
    }

    [Fact]
    public void Saychat_shouts_are_posted_only_with_SayChatWebhook_and_to_the_PlayerShout_url()
    {
        var hook = Hook("saychat");
        var cfg = WebhookConfigs.Get(1)!;
        Run("saychat", "None", "Admin", "first");
        var fakes = (List<FakePlayerInfo>)typeof(FakePlayerAPI).GetField("Players", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        fakes.AddRange([new(), new() { UserInfo = { UserId = new("Steam_76561198000000001") } }]);
        Host.Run("shout Bob from a second fake player");
        fakes.Clear();
        Thread.Sleep(1000);
        Assert.Empty(Posts(hook));

        Config.SayChatWebhook!.Value = true;
        cfg.PlayerShoutWebhookURL.Value = "https://discord.com/api/webhooks/1/shouts";
        try
        {
            Run("saychat", "None", "Admin", "second");
            Assert.Equal("📢 ** Admin second**", Content("/api/webhooks/1/shouts"));
            Assert.Empty(Posts(hook));
        }
        finally
        {
            Config.SayChatWebhook.Value = false;
            cfg.PlayerShoutWebhookURL.Value = "";
        }
    }

    [Fact]
    public void New_day()
    {
        var hook = Hook("day");
        Host.Run("newday");
        Assert.Equal($"🌅 **New day: {EnvMan.instance.GetCurrentDay()}**", Content(hook));
    }

    [Fact]
    public void Raid_start_and_stop()
    {
        var hook = Hook("raid");
        Run("startevent", "army_eikthyr", "1", "2", "3");
        Assert.Equal("⚔️ **Event army_eikthyr started at (1.00, 2.00, 3.00)**", Content(hook));
        Run("stopevent");
        Assert.Equal("🛑 **Event stopped**", Content(hook, 2));
    }

    [Fact]
    public void Basic_messages_past_1950_characters_are_split_into_parts()
    {
        var hook = Hook("long");
        Host.Run("shout Bob " + new string('a', 3000));
        var posts = Posts(hook, 2).Select(p => (string)p.Message["content"]).ToArray();
        Assert.StartsWith("[Part 1/2] 📢 ** Bob aaa", posts[0]);
        Assert.Equal(1950 + "[Part 1/2] ".Length, posts[0].Length);
        Assert.StartsWith("[Part 2/2] aaa", posts[1]);
        Assert.All(posts, p => Assert.True(p.Length <= 2000));
    }

    [Fact]
    public void Advanced_messages_are_one_embed_as_the_event_config_says()
    {
        var cfg = WebhookConfigs.Get(1)!;
        var hook = Hook("advanced");
        cfg.MessageFormat.Value = WebhookMessageFormat.Advanced;
        cfg.WebhookName.Value = "Valheim Bot";
        try
        {
            Host.Run("ping Bob 4 5 6");
            var message = Posts(hook, 1)[0].Message;
            Assert.Equal("Valheim Bot", (string)message["username"]);
            Assert.Null(message["content"]);
            var embed = message["embeds"]!.AsArray().Single()!;
            Assert.Equal("PlayerPing Event", (string)embed["title"]);
            Assert.Equal("📍 **Bob pinged 4.0, 5.0, 6.0**", (string)embed["description"]);
            Assert.Equal(0xFFFFFF, (int)embed["color"]);
            Assert.Equal("PlayerPing Event", (string)embed["author"]!["name"]);
            Assert.Equal("Valheim Server - PlayerPing Event", (string)embed["footer"]!["text"]);
            Assert.Null(embed["fields"]);
            Assert.Null(embed["image"]);
        }
        finally
        {
            cfg.MessageFormat.Value = WebhookMessageFormat.Basic;
            cfg.WebhookName.Value = "Valheim Server";
        }
    }

    [Fact]
    public void A_malformed_url_is_skipped_with_one_warning()
    {
        var cfg = WebhookConfigs.Get(1)!;
        var mark = Mark;
        cfg.WebhookURL.Value = "https://discord.example/api/webhooks/1/bad";
        Host.Run("save");
        Host.Run("save");
        Until(() => Count("Webhook 1 URL is malformed", mark) == 1);
        Thread.Sleep(500);
        Assert.Equal(1, Count("Webhook 1 URL is malformed", mark));
        Assert.DoesNotContain(Server.DiscordPosts, p => p.Webhook.EndsWith("/bad"));
    }

    [Fact]
    public void A_rate_limited_webhook_waits_out_Retry_After()
    {
        var hook = Hook("burst");
        for (var i = 0; i < 7; i++) Host.Run("shout Bob burst " + i);
        var posts = Posts(hook, 6);
        Thread.Sleep(500);
        Assert.Equal(6, Posts(hook).Length);
        Assert.True(posts[5].At - posts[0].At >= TimeSpan.FromSeconds(1.9));
    }

    [Fact]
    public void Each_webhook_set_gets_the_events_it_filters_for()
    {
        var first = Hook("sets");
        var before = Posts(SecondHook).Length;
        Host.Run("newday");
        Host.Run("save");
        Assert.Contains("💾 **World saved**", Posts(first, 2).Select(p => (string)p.Message["content"]));
        var posts = Posts(SecondHook, before + 1);
        Thread.Sleep(500);
        Assert.Equal(before + 1, Posts(SecondHook).Length);
        var message = posts[before].Message;
        Assert.Equal("Second", (string)message["username"]);
        Assert.Equal("https://media.example/icons/Avatar.png", (string)message["avatar_url"]);
        Assert.Equal("💾 **World saved**", (string)message["embeds"]![0]!["description"]);
        Assert.Equal("ServerSave Event", (string)message["embeds"]![0]!["title"]);
    }
}
