using System.Collections.Generic;

namespace UltimateServerControl.Webhooks;

/// <summary>
/// Minimal Discord webhook payload — only the fields Discord.Send uses.
/// </summary>
internal sealed class DiscordPayload
{
    public string? username { get; set; }
    public string? avatar_url { get; set; }
    public string? content { get; set; }
    public List<DiscordEmbed>? embeds { get; set; }
}
