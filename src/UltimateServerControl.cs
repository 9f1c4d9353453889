/*
 * Polls a remote HTTP API for pending commands for each configured server id and runs them through
 * the command registry, then posts one status per command back to the API. UpdateGet does its
 * network work on a thread-pool task and only enqueues packets into a concurrent queue.
 * QueueProcess runs on the Unity main thread through InvokeRepeating, drains that queue, skips ids
 * it has already run, and sends the responses as one batch. Awake must set up config before the
 * registry and the timers, because the poll interval and API key come from config. A file watcher
 * reloads the config file whenever it changes on disk.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace UltimateServerControl;

/// <summary>
/// USC plugin entry. Polls the USC API for pending commands and dispatches
/// them through the command registry.
/// </summary>
[BepInPlugin(ModGUID, ModName, ModVersion)]
#pragma warning disable BepInEx001
public class UltimateServerControlPlugin : BaseUnityPlugin
{
    internal const string ModName = "UltimateServerControl";
    internal const string ModVersion = "1.0.8";
    internal const string Author = "WelriDor";
    internal const string ModGUID = Author + "." + ModName;
    /// <summary>
    /// Static so that other classes, such as WebhookConfigs, can log through the same source.
    /// </summary>
    public static readonly ManualLogSource UltimateServerControlLogger = Logger.CreateLogSource(ModName);

    private static readonly string ConfigFileName = ModGUID + ".cfg";
    /// <summary>
    /// Used by ReadConfigValues to confirm that the file still exists before reloading it.
    /// </summary>
    private static readonly string ConfigFileFullPath = BepInEx.Paths.ConfigPath + Path.DirectorySeparatorChar + ConfigFileName;

    /// <summary>
    /// Awake uses this instance to apply every Harmony patch in this assembly.
    /// </summary>
    private readonly Harmony _harmony = new(ModGUID);
    /// <summary>
    /// Concurrent because UpdateGet fills it from thread-pool tasks while QueueProcess drains it on
    /// the main thread.
    /// </summary>
    private readonly ConcurrentQueue<CommandPacket> _queue = new();

    // Rate-limit warning logging so a misconfigured key doesn't spam the log.
    private static readonly HashSet<string> WarnedKeys = new();
    /// <summary>
    /// Each key logs at most once per process, since the set is never cleared; for example, "auth:"
    /// plus a server id warns once no matter how many polls return 401.
    /// </summary>
    private static void WarnOnce(string key, string message)
    {
        // The lock is needed because UpdateGet calls this from a background task; Add returns
        // false for a key already seen, so repeat calls return before logging.
        lock (WarnedKeys) { if (!WarnedKeys.Add(key)) return; }
        UltimateServerControlLogger.LogWarning(message);
    }

    // Track executed IDs so re-delivered commands stay idempotent.
    private const int ExecutedCommandsCapacity = 10_000;
    /// <summary>
    /// The set gives fast membership checks, and the queue below keeps insertion order so the
    /// oldest id can be evicted.
    /// </summary>
    private static readonly HashSet<Guid> ExecutedCommands = new();
    private static readonly Queue<Guid> ExecutedOrder = new();
    /// <summary>
    /// Called only from QueueProcess on the main thread; once more than 10,000 ids are held, the
    /// oldest ones are dropped and would no longer be skipped if they were delivered again.
    /// </summary>
    private static void MarkExecuted(Guid id)
    {
        // A duplicate id returns here, so the queue never holds an id twice and stays in step with
        // the set.
        if (!ExecutedCommands.Add(id)) return;
        ExecutedOrder.Enqueue(id);
        while (ExecutedOrder.Count > ExecutedCommandsCapacity)
            ExecutedCommands.Remove(ExecutedOrder.Dequeue());
    }

    /// <summary>
    /// One client is shared by the polling and response requests.
    /// </summary>
    private static readonly HttpClient ApiClient = new(new HttpClientHandler());

    /// <summary>
    /// Built by fastJSON from the body of a pending-commands response.
    /// </summary>
    [Serializable]
    public struct CommandPacket
    {
        public Guid ID { get; set; }

        /// <summary>
        /// Command kind.
        /// See <see cref="Core.Commands.CommandPacketType"/> for ids.
        /// </summary>
        public int Command { get; set; }

        /// <inheritdoc cref="Command"/>
        public Core.Commands.CommandPacketType? Cmd { get; set; }

        public string[]? Args { get; set; }
    }

    /// <summary>
    /// One is created per command that runs, and a list of them is serialized as the response body.
    /// </summary>
    public struct ResponsePacket(Guid id, ECommandStatus status, string result)
    {
        public Guid ID { get; set; } = id;
        public ECommandStatus Status { get; set; } = status;
        public string Result { get; set; } = result;
    }

    /// <summary>
    /// With Pending at 1 and Sent at 2 implicitly, each nonzero member is a distinct bit;
    /// QueueProcess only ever reports Success or Failed.
    /// </summary>
    [Flags]
    public enum ECommandStatus : byte
    {
        None,
        Pending,
        Sent,
        Success = 1 << 2,
        Failed = 1 << 3,
        Timeout = 1 << 4
    }

    /// <summary>
    /// Null until Awake runs; QueueProcess relies on it being set by then.
    /// </summary>
    private Core.Commands.Registry? _registry;

    private void Awake()
    {
        // Coalesce config writes during init.
        bool wasSaving = Config.SaveOnConfigSet;
        // Turned off so the many Bind calls during init do not each write the file; it is
        // restored, and the file saved once, only if it was on before.
        Config.SaveOnConfigSet = false;

        // Must run first, because the registry and the UpdateGet interval below read config
        // values.
        Core.Config.Initialize(Config);
        _registry = new Core.Commands.Registry(this);

        // These global settings govern both serializing responses and parsing incoming packets;
        // UseValuesOfEnums writes enums such as ECommandStatus as numbers.
        fastJSON.JSON.Parameters = new fastJSON.JSONParameters
        {
            UseExtensions = false,
            SerializeNullValues = false,
            DateTimeMilliseconds = false,
            UseUTCDateTime = true,
            UseOptimizedDatasetSchema = true,
            UseValuesOfEnums = true,
            UseFastGuid = false
        };

        // First run at 5 s, then every 5 s.
        InvokeRepeating(nameof(QueueProcess), 5f, 5f);
        // The interval is read once here, so later config changes take effect only after a
        // restart; it falls back to 5 s if the entry is missing.
        InvokeRepeating(nameof(UpdateGet), 3f, Core.Config.SecondsBetweenRequests?.Value ?? 5f);
        _harmony.PatchAll(Assembly.GetExecutingAssembly());
        SetupWatcher();

        if (wasSaving)
        {
            Config.SaveOnConfigSet = true;
            Config.Save();
        }
    }

    private void OnDestroy()
    {
        // Disposing first stops the watcher from calling Reload while the plugin is being torn
        // down.
        _configWatcher?.Dispose();
        Config.Save();
    }

    /// <summary>
    /// Drains the command queue, dispatches each packet via the registry,
    /// then POSTs the responses back to the API.
    /// </summary>
    private void QueueProcess()
    {
        // Without a network instance, nothing is processed and packets stay queued for a later
        // tick.
        if (!ZNet.instance) return;
        if (_queue.Count <= 0) return;

        List<ResponsePacket> responses = new();
        while (_queue.TryDequeue(out CommandPacket packet))
        {
            // Already executed ids are dropped silently, with no response sent for them.
            if (ExecutedCommands.Contains(packet.ID)) continue;

            // The int is cast without validation, so an unknown number reaches the registry
            // unchanged.
            Core.Commands.CommandPacketType type = (Core.Commands.CommandPacketType)packet.Command;
            // Missing Args become an empty array, so the registry never receives null.
            var result = _registry!.Run(type, packet.Args ?? Array.Empty<string>());

            if (!result.Success)
                UltimateServerControlLogger.LogWarning($"Command {type} failed: {result.Message}");

            responses.Add(new ResponsePacket(
                packet.ID,
                result.Success ? ECommandStatus.Success : ECommandStatus.Failed,
                result.Message));
            // Marked even when the command failed, so a redelivered failure is not run again.
            MarkExecuted(packet.ID);
        }

        // Returns when every packet was a duplicate.
        if (responses.Count <= 0) return;

        // Serialized on the main thread, so the background task captures only the finished string.
        var json = fastJSON.JSON.ToJSON(responses);
        // Fire-and-forget: the HTTP status is not examined, and network and timeout errors are
        // discarded, so a batch that fails to send is not sent again.
        _ = Task.Run(async () =>
        {
            try
            {
                var responseMessage = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                responseMessage.Headers.Add("x-api-key", Core.Config.ApiKey?.Value ?? string.Empty);
                await ApiClient.PostAsync(APILink + "/commands/responses", responseMessage);
            }
            catch (HttpRequestException) { }
            catch (TaskCanceledException) { }
        });
    }

    /// <summary>
    /// Base address for both the pending-commands and response endpoints.
    /// </summary>
    internal const string APILink = "https://usc-api.example/api/v1";

    private void UpdateGet()
    {
        if (!ZNet.instance) return;
        // Polling needs both a server list and an API key; when either is blank, no request is
        // made.
        if (string.IsNullOrWhiteSpace(Core.Config.Servers?.Value)) return;
        if (string.IsNullOrWhiteSpace(Core.Config.ApiKey?.Value)) return;
        // Captured on the main thread so the background task does not read config entries.
        var serverList = Core.Config.Servers.Value;
        var apiKey = Core.Config.ApiKey?.Value ?? string.Empty;
        _ = Task.Run(async () =>
        {
            try
            {
                // The list is comma-separated, and entries that do not parse as a Guid are
                // skipped; servers are requested one after another.
                foreach (string guid in serverList.Split(','))
                {
                    if (!Guid.TryParse(guid, out _)) continue;
                    using var request = new HttpRequestMessage(HttpMethod.Post, $"{APILink}/servers/{guid}/commands/pending");
                    request.Headers.Add("x-api-key", apiKey);
                    var httpResponse = await ApiClient.SendAsync(request);
                    var code = (int)httpResponse.StatusCode;

                    // Only a 200 enqueues packets; 401/403 and 404 warn once per server, and every
                    // other status is ignored until the next poll.
                    switch (code)
                    {
                        case 200:
                        {
                            var body = await httpResponse.Content.ReadAsStringAsync();
                            // The body is expected to be a JSON array of packets.
                            var packets = fastJSON.JSON.ToObject<List<CommandPacket>>(body);
                            foreach (var packet in packets)
                                _queue.Enqueue(packet);
                            break;
                        }
                        case 429: break;
                        case 401:
                        case 403:
                            // The server id is part of the key, so each server gets its own single
                            // warning.
                            WarnOnce("auth:" + guid, $"USC API rejected (auth) for server {guid} — check your API key.");
                            break;
                        case 404: WarnOnce("404:" + guid, $"USC API returned 404 for server {guid} — server id may be wrong."); break;
                        case 402: break;
                        default: break;
                    }
                }
            }
            catch (HttpRequestException) { }
            catch (TaskCanceledException) { }
            catch (Exception ex) { WarnOnce("updateget-ex:" + ex.GetType().Name, $"USC API request failed: {ex.Message}"); }
        });
    }

    private FileSystemWatcher? _configWatcher;

    private void SetupWatcher()
    {
        // SynchronizingObject routes the watcher's events through BepInEx's threading helper
        // rather than the watcher's own thread.
        _configWatcher = new FileSystemWatcher(BepInEx.Paths.ConfigPath, ConfigFileName)
        {
            IncludeSubdirectories = true,
            SynchronizingObject = ThreadingHelper.SynchronizingObject,
            EnableRaisingEvents = true
        };
        // Changed, Created and Renamed all lead to the same reload.
        _configWatcher.Changed += ReadConfigValues;
        _configWatcher.Created += ReadConfigValues;
        _configWatcher.Renamed += ReadConfigValues;
    }

    private void ReadConfigValues(object sender, FileSystemEventArgs e)
    {
        // Skips the reload when the event leaves the file missing, for example after it has been
        // renamed away.
        if (!File.Exists(ConfigFileFullPath)) return;
        try
        {
            Config.Reload();
        }
        catch (Exception ex)
        {
            // A failed reload is only logged, and the watcher stays active for later edits.
            UltimateServerControlLogger.LogError($"Failed to reload {ConfigFileName}: {ex.Message}");
        }
    }
}
