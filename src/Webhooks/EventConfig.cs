/*
 * Holds the BepInEx config entries that shape one event's message: title, template and footer
 * text, an integer colour, three image URLs and five show/hide switches. Each property stays null
 * until assigned.
 */
using BepInEx.Configuration;

namespace UltimateServerControl.Webhooks;

/// <summary>
/// Config entries for one event of one webhook set.
/// </summary>
public class EventConfig
{
    /// <summary>
    /// ConfigEntry&lt;T&gt;.Value reads the current setting on each access, so holders of this
    /// object see config edits without rebuilding it.
    /// </summary>
    public ConfigEntry<string> EventTitle { get; set; }
    public ConfigEntry<string> EventMessageTemplate { get; set; }
    public ConfigEntry<string> EventFooterText { get; set; }
    public ConfigEntry<int> EventColor { get; set; }
    public ConfigEntry<string> EventAuthorIconUrl { get; set; }
    public ConfigEntry<string> EventThumbnailUrl { get; set; }
    public ConfigEntry<string> EventImageURL { get; set; }
    public ConfigEntry<bool> ShowEventAuthor { get; set; }
    public ConfigEntry<bool> ShowEventThumbnail { get; set; }
    public ConfigEntry<bool> ShowEventFooter { get; set; }
    public ConfigEntry<bool> ShowEventImage { get; set; }
    public ConfigEntry<bool> ShowEventFieldLabels { get; set; }
}
