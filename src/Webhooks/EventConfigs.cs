/*
 * Binds one config section for every pair of webhook index and non-None event, holding twelve
 * entries for title, template, footer, color, icon, thumbnail, image and show toggles. Each group
 * is stored under a key of the form "index:Event" so that Get can find it later.
 * WebhookConfigs.Initialize calls Initialize with the already clamped webhook count.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace UltimateServerControl.Webhooks;

/// <summary>
/// Per-event config sections.
/// </summary>
public static class EventConfigs
{
    /// <summary>
    /// Keys look like "2:PlayerJoin"; the event part is the enum's ToString value.
    /// </summary>
    private static readonly Dictionary<string, EventConfig> All = new();

    /// <summary>
    /// Webhook indexes start at 1 to match WebhookConfigs; a count of 2 binds every event twice,
    /// once per index.
    /// </summary>
    public static void Initialize(ConfigFile config, int webhookCount)
    {
        // Generate every event for each webhook index.
        for (int idx = 1; idx <= webhookCount; idx++)
            foreach (WebhookEvents e in Enum.GetValues(typeof(WebhookEvents)))
                if (e != WebhookEvents.None)
                    Bind(config, idx, e);
    }

    private static void Bind(ConfigFile config, int idx, WebhookEvents ev)
    {
        // The event name appears in the section name, the default title and footer text, and each
        // entry description.
        string evName = ev.ToString();
        // One section per event, scoped to webhook index so
        // multiple webhooks each get their own template set.
        string section = $"03.{idx:D2}.{Defaults.IndexOf(ev):D2} - Discord Webhook {idx} - Event {evName}";
        // Example: index 1 with PlayerJoin (index 6) gives the section "03.01.06 - Discord Webhook
        // 1 - Event PlayerJoin". Binding the same pair again overwrites the dictionary entry.
        All[$"{idx}:{ev}"] = new EventConfig
        {
            EventTitle = config.Bind(section, "01 - Title", evName + " Event", $"Title for {evName} event"),
            EventMessageTemplate = config.Bind(section, "02 - Message Template", Defaults.Template(ev), $"Message template for {evName} event"),
            EventFooterText = config.Bind(section, "03 - Footer Text", "Valheim Server - " + evName + " Event", $"Footer text for {evName} event"),
            EventColor = config.Bind(section, "04 - Color", Defaults.Color(ev), $"Color for {evName} event (decimal color code)"),
            EventAuthorIconUrl = config.Bind(section, "05 - Author Icon URL", Defaults.AuthorIcon(ev), $"Author icon URL for {evName} event"),
            EventThumbnailUrl = config.Bind(section, "06 - Thumbnail URL", Defaults.Thumbnail(ev), $"Thumbnail URL for {evName} event"),
            EventImageURL = config.Bind(section, "07 - Image URL", Defaults.Image(ev), $"Image URL for {evName} event"),
            ShowEventAuthor = config.Bind(section, "08 - Show Author", true, $"Whether to show author for {evName} event"),
            ShowEventThumbnail = config.Bind(section, "09 - Show Thumbnail", false, $"Whether to show thumbnail for {evName} event"),
            ShowEventFieldLabels = config.Bind(section, "10 - Show Field Labels", false, $"Whether to show field labels (Source, Player, Message, etc.) for {evName} event"),
            ShowEventFooter = config.Bind(section, "11 - Show Footer", true, $"Whether to show footer for {evName} event"),
            ShowEventImage = config.Bind(section, "12 - Show Image", false, $"Whether to show image for {evName} event"),
        };
    }

    /// <summary>
    /// Returns null for any pair that was never bound, such as an index above the count used at
    /// init.
    /// </summary>
    public static EventConfig? Get(int idx, WebhookEvents ev)
        => All.TryGetValue($"{idx}:{ev}", out var c) ? c : null;
}
