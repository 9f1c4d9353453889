/*
 * Reads how many webhooks to configure, binds one settings section per index, attaches URL
 * validators, and then binds the per-event sections through EventConfigs with the same clamped
 * count. Sections exist only for the count read at init, while Get, GetTemplate and Active filter
 * against the current MaxWebhookCount value. Raising the count at runtime therefore lets indexes
 * through the filter that have no bound config until the next start.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace UltimateServerControl.Webhooks;

/// <summary>
/// Container for all webhook config sections.
/// </summary>
public static class WebhookConfigs
{
    /// <summary>
    /// Null until Initialize runs, in which case the lookups below treat the count as 1.
    /// </summary>
    public static ConfigEntry<int>? MaxWebhookCount { get; private set; }
    /// <summary>
    /// Keys run from 1 up to the clamped count set at init.
    /// </summary>
    private static readonly Dictionary<int, WebhookConfig> All = new();

    public static void Initialize(ConfigFile config)
    {
        MaxWebhookCount = config.Bind("02 - Webhook Settings", "01 - MaxWebhook Count", 1,
            "Number of webhook sets to generate (1-10)");
        // Example: a stored value of 0 becomes 1, and 25 becomes 10; only this clamped value
        // decides how many sections are bound.
        int count = Mathf.Clamp(MaxWebhookCount.Value, 1, 10);
        // Bind must come before WireValidators, because WireValidators reads All[i].
        for (int i = 1; i <= count; i++) { Bind(config, i); WireValidators(i); }
        EventConfigs.Initialize(config, count);
    }

    /// <summary>
    /// Validation runs only when a URL setting changes, not on the value loaded at startup.
    /// </summary>
    private static void WireValidators(int index)
    {
        var cfg = All[index];
        cfg.WebhookURL.SettingChanged += (_, _) => ValidateWebhook(index, "Webhook URL", cfg.WebhookURL.Value);
        cfg.PlayerShoutWebhookURL.SettingChanged += (_, _) => ValidateWebhook(index, "PlayerShout Webhook URL", cfg.PlayerShoutWebhookURL.Value);
    }

    private static void ValidateWebhook(int index, string label, string url)
    {
        // An empty URL disables the webhook, so it is not reported.
        if (string.IsNullOrEmpty(url)) return;
        // A malformed URL is only logged and left in place.
        if (!Discord.IsValidWebhookUrl(url))
            UltimateServerControlPlugin.UltimateServerControlLogger.LogWarning(
                $"Webhook {index} {label} is malformed — expected https://discord.com/api/webhooks/...");
    }

    private static void Bind(ConfigFile config, int index)
    {
        // Example: index 3 becomes "03.03 - Discord Webhook 3"; D2 padding keeps two-digit indexes
        // the same width.
        string section = $"03.{index:D2} - Discord Webhook {index}";
        // The Events default enables all eleven listed event flags.
        All[index] = new WebhookConfig
        {
            ShowServerPrefix = config.Bind(section, "01 - Show Server Prefix", false,
                "Whether to enable or disable showing 'Server:' prefix in chat messages"),
            ServerPrefixText = config.Bind(section, "02 - Server Prefix Text", "Server",
                "Text to use as server prefix if enabled"),
            WebhookURL = config.Bind(section, "03 - Webhook URL", "",
                "Discord webhook URL for all events except PlayerShout. Leave empty to disable this webhook"),
            PlayerShoutWebhookURL = config.Bind(section, "04 - PlayerShout Webhook URL", "",
                "Discord webhook URL specifically for PlayerShout events. If empty, PlayerShout events will use the main webhook URL"),
            WebhookName = config.Bind(section, "05 - Webhook Name", "Valheim Server",
                $"Name to display for webhook {index} (default is Valheim Server)"),
            WebhookAvatar = config.Bind(section, "06 - Webhook Avatar", "https://media.example/icons/Avatar.png",
                $"Default avatar URL for webhook {index}"),
            Events = config.Bind(section, "07 - Events",
                WebhookEvents.ServerStart | WebhookEvents.ServerStop | WebhookEvents.ServerSave |
                WebhookEvents.EventStart | WebhookEvents.EventStop |
                WebhookEvents.PlayerJoin | WebhookEvents.PlayerLeave |
                WebhookEvents.PlayerShout | WebhookEvents.PlayerPing |
                WebhookEvents.PlayerDeath | WebhookEvents.NewDayNumber,
                $"Events to send to webhook {index}"),
            MessageFormat = config.Bind(section, "08 - Message Format", WebhookMessageFormat.Basic,
                "Message format: Basic (simple text) or Advanced (rich embed)"),
            DefaultEmbedColor = config.Bind(section, "09 - Default Embed Color", 0x3498DB,
                "The default embed color for embeds in Advanced format if no event color is specified"),
            DefaultImageURL = config.Bind(section, "10 - Default Image URL", Defaults.Image(WebhookEvents.ServerStart),
                "Default image URL for embeds in Advanced format if no event image is specified"),
            DefaultThumbnail = config.Bind(section, "11 - Default Thumbnail", false,
                "Whether to enable or disable thumbnails in Advanced format by default"),
            ShowField = config.Bind(section, "12 - Default Field", true,
                "Whether to show field (Source, Player, Message, etc.) in Advanced format"),
            DefaultFooter = config.Bind(section, "13 - Default Footer", true,
                "Whether to enable or disable footer in Advanced format by default"),
            DefaultImage = config.Bind(section, "14 - Default Image", false,
                "Whether to enable or disable images in Advanced format by default"),
        };
    }

    public static WebhookConfig? Get(int index)
    {
        // Checks the live value rather than the clamped one, so an index that passes can still be
        // missing from All and return null.
        if (index > (MaxWebhookCount?.Value ?? 1)) return null;
        return All.TryGetValue(index, out var c) ? c : null;
    }

    public static string GetTemplate(int index, WebhookEvents ev)
    {
        // Unlike Get, this also rejects indexes below 1 and returns an error text instead of null.
        if (index < 1 || index > (MaxWebhookCount?.Value ?? 1)) return $"Invalid webhook index: {index}";
        var eventConfig = EventConfigs.Get(index, ev);
        // Falls back first to the bound template and then to the built-in default when no event
        // entry exists.
        return eventConfig?.EventMessageTemplate?.Value ?? Defaults.Template(ev);
    }

    public static IEnumerable<KeyValuePair<int, WebhookConfig>> Active
    {
        get
        {
            // Read on each enumeration, so lowering the setting hides higher indexes without
            // removing their entries.
            int count = MaxWebhookCount?.Value ?? 1;
            foreach (var kv in All)
                if (kv.Key <= count)
                    yield return kv;
        }
    }
}
