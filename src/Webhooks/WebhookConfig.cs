/*
 * Holds the BepInEx config entries for one webhook set: two target URLs, sender name and avatar,
 * the chosen events, the message format, default colour, image and toggles, a server prefix and a
 * field switch. Properties stay null until assigned.
 */
using BepInEx.Configuration;

namespace UltimateServerControl.Webhooks;

/// <summary>
/// Config entries for one webhook set.
/// </summary>
public class WebhookConfig
{
    public ConfigEntry<string> WebhookURL { get; set; }
    public ConfigEntry<string> PlayerShoutWebhookURL { get; set; }
    public ConfigEntry<string> WebhookName { get; set; }
    public ConfigEntry<string> WebhookAvatar { get; set; }
    /// <summary>
    /// This entry is typed on the WebhookEvents enum, and BepInEx stores enum entries by name in
    /// the config file.
    /// </summary>
    public ConfigEntry<WebhookEvents> Events { get; set; }
    public ConfigEntry<WebhookMessageFormat> MessageFormat { get; set; }
    public ConfigEntry<int> DefaultEmbedColor { get; set; }
    public ConfigEntry<string> DefaultImageURL { get; set; }
    public ConfigEntry<bool> DefaultThumbnail { get; set; }
    public ConfigEntry<bool> DefaultFooter { get; set; }
    public ConfigEntry<bool> DefaultImage { get; set; }
    public ConfigEntry<bool> ShowServerPrefix { get; set; }
    public ConfigEntry<string> ServerPrefixText { get; set; }
    public ConfigEntry<bool> ShowField { get; set; }
}
