/*
 * Supplies the per-event defaults that EventConfigs binds into config: a message template, an
 * embed color, an author icon, a thumbnail and an image, plus a numeric index used in section
 * names. Templates hold numbered placeholders such as $1 and $2. Events that are not listed fall
 * back to generic values, so every lookup returns something.
 */
using System.Collections.Generic;

namespace UltimateServerControl.Webhooks;

/// <summary>
/// Per-event default templates + colors.
/// </summary>
public static class Defaults
{
    /// <summary>
    /// Template reads from this dictionary; events with no key here get the generic fallback.
    /// </summary>
    public static readonly Dictionary<WebhookEvents, string> Templates = new()
    {
        [WebhookEvents.ServerStart] = "🟢 **Server started**",
        [WebhookEvents.ServerStop] = "🔴 **Server stopped**",
        [WebhookEvents.ServerSave] = "💾 **World saved**",
        [WebhookEvents.EventStart] = "⚔️ **Event $1 started at $2**",
        [WebhookEvents.EventStop] = "🛑 **Event stopped**",
        [WebhookEvents.PlayerJoin] = "👋 **$1 joined the server**",
        [WebhookEvents.PlayerLeave] = "👋 **$1 left the server**",
        [WebhookEvents.PlayerShout] = "📢 **$1 $2 $3**",
        [WebhookEvents.PlayerPing] = "📍 **$1 pinged $2**",
        [WebhookEvents.PlayerDeath] = "💀 **$1 died**",
        [WebhookEvents.NewDayNumber] = "🌅 **New day: $1**"
    };

    /// <summary>
    /// Example: an event with no entry, such as None, yields "**None event**".
    /// </summary>
    public static string Template(WebhookEvents ev)
        => Templates.TryGetValue(ev, out var t) ? t : $"**{ev} event**";

    /// <summary>
    /// Colors are integers written in hex here, while the config entries describe them as decimal
    /// codes; unlisted events get the same fallback value that WebhookConfigs uses as its default
    /// embed color.
    /// </summary>
    public static int Color(WebhookEvents ev) => ev switch
    {
        WebhookEvents.ServerStart => 0x57F287,
        WebhookEvents.ServerStop => 0xED4245,
        WebhookEvents.ServerSave => 0x5865F2,
        WebhookEvents.EventStart => 0xFF0000,
        WebhookEvents.EventStop => 0xFFFF00,
        WebhookEvents.PlayerJoin => 0x57F287,
        WebhookEvents.PlayerLeave => 0xED4245,
        WebhookEvents.PlayerShout => 0xFFFFFF,
        WebhookEvents.PlayerPing => 0xFFFFFF,
        WebhookEvents.PlayerDeath => 0xED4245,
        WebhookEvents.NewDayNumber => 0xFFFFFF,
        _ => 0x3498DB
    };

    /// <summary>
    /// The fallback icon matches the default webhook avatar that WebhookConfigs binds.
    /// </summary>
    public static string AuthorIcon(WebhookEvents ev) => ev switch
    {
        WebhookEvents.ServerStart => "https://media.example/icons/ServerStart.png",
        WebhookEvents.ServerStop => "https://media.example/icons/ServerStop.png",
        WebhookEvents.ServerSave => "https://media.example/icons/ServerSave.png",
        WebhookEvents.EventStart => "https://media.example/icons/EventStart.png",
        WebhookEvents.EventStop => "https://media.example/icons/EventStop.png",
        WebhookEvents.PlayerJoin => "https://media.example/icons/PlayerJoin.png",
        WebhookEvents.PlayerLeave => "https://media.example/icons/PlayerLeave.png",
        WebhookEvents.PlayerShout => "https://media.example/icons/PlayerShout.png",
        WebhookEvents.PlayerPing => "https://media.example/icons/PlayerPing.png",
        WebhookEvents.PlayerDeath => "https://media.example/icons/PlayerDeath.png",
        WebhookEvents.NewDayNumber => "https://media.example/icons/NewDay.png",
        _ => "https://media.example/icons/Avatar.png"
    };

    public static string Thumbnail(WebhookEvents ev) => "";
    /// <summary>
    /// Returns the same value for every event; WebhookConfigs also uses it, through ServerStart, as
    /// the webhook-level default image.
    /// </summary>
    public static string Image(WebhookEvents ev) => "";

    /// <summary>
    /// Stable section index per event — 1..11 in WebhookEvents declaration order.
    /// </summary>
    internal static int IndexOf(WebhookEvents ev) => ev switch
    {
        WebhookEvents.ServerStart => 1,
        WebhookEvents.ServerStop => 2,
        WebhookEvents.ServerSave => 3,
        WebhookEvents.EventStart => 4,
        WebhookEvents.EventStop => 5,
        WebhookEvents.PlayerJoin => 6,
        WebhookEvents.PlayerLeave => 7,
        WebhookEvents.PlayerShout => 8,
        WebhookEvents.PlayerPing => 9,
        WebhookEvents.PlayerDeath => 10,
        WebhookEvents.NewDayNumber => 11,
        _ => 0
    };
}
