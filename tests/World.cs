using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using UltimateServerControl.Core.Commands;
using UltimateServerControl.Webhooks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// One run of the whole, shared by every test (Harmony patches a process once): the USC API and Discord stand-in,
// then the host stand-in with the plugin loaded, reached through the proxy as the host's process reaches it.
public static class World
{
    public const string ApiKey = "test-key";
    public const string ServerId = "0b8e7a52-1c3d-4e5f-8a9b-0c1d2e3f4a5b";
    public const string SecondHook = "/api/webhooks/2/second";

    public static readonly string ConfigFile;
    public static readonly StandInServer Server;
    public static readonly Registry Registry;
    private static readonly StringBuilder Output = new();
    private static readonly TextWriter Writer = TextWriter.Synchronized(new StringWriter(Output));

    static World()
    {
        System.Console.SetOut(Writer);
        Server = new StandInServer(ApiKey, [ServerId], Path.GetFullPath(Environment.GetEnvironmentVariable("SSL_CERT_FILE")!));
        HttpClient.DefaultProxy = new WebProxy($"http://127.0.0.1:{Server.Port}");

        var config = Path.Combine(Path.GetTempPath(), "usc-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(config);
        ConfigFile = Path.Combine(config, "WelriDor.UltimateServerControl.cfg");
        File.WriteAllText(ConfigFile, $"""
            [01 - General Settings]
            01 - API Key = {ApiKey}
            02 - Servers = {ServerId}
            03 - Seconds Between Requests = 1
            [02 - Webhook Settings]
            01 - MaxWebhook Count = 2
            [03.01 - Discord Webhook 1]
            03 - Webhook URL = https://discord.com/api/webhooks/1/start
            [03.02 - Discord Webhook 2]
            03 - Webhook URL = https://discord.com{SecondHook}
            05 - Webhook Name = Second
            07 - Events = ServerSave, PlayerJoin
            08 - Message Format = Advanced
            """);
        Host.Start(config);
        Registry = (Registry)typeof(UltimateServerControl.UltimateServerControlPlugin)
            .GetField("_registry", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(Host.Plugin)!;
        Host.Run("join Bob 76561198000000001");
        Posts("/api/webhooks/1/start", 2);
    }

    // On the game's main thread, as the plugin runs its commands.
    public static Result Run(string command, params string[] args)
    {
        lock (UnityEngine.MonoBehaviour.MainThread) return Registry.Run(command, args);
    }

    public static int Mark
    {
        get { lock (Writer) return Output.Length; }
    }

    public static string Since(int mark)
    {
        lock (Writer) return Output.ToString(mark, Output.Length - mark);
    }

    public static int Count(string text, int mark = 0) =>
        Since(mark).Split(text).Length - 1;

    public static void Until(Func<bool> condition, double seconds = 8)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < end) Thread.Sleep(100);
        Assert.True(condition());
    }

    // Points webhook set 1 at a webhook of the test's own and answers its path.
    public static string Hook(string name)
    {
        WebhookConfigs.Get(1)!.WebhookURL.Value = "https://discord.com/api/webhooks/1/" + name;
        return "/api/webhooks/1/" + name;
    }

    public static DiscordPost[] Posts(string hook) => Server.DiscordPosts.Where(p => p.Webhook == hook).ToArray();

    public static DiscordPost[] Posts(string hook, int count)
    {
        Until(() => Posts(hook).Length >= count);
        return Posts(hook);
    }

    public static string Content(string hook, int count = 1) => (string)Posts(hook, count)[count - 1].Message["content"];
}
