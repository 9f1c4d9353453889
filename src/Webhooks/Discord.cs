using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BepInEx.Configuration;
using fastJSON;
using HarmonyLib;
using UnityEngine;
using static UltimateServerControl.UltimateServerControlPlugin;

namespace UltimateServerControl.Webhooks;

internal sealed class DiscordEmbed
{
  public string title { get; set; }
  public string description { get; set; }
  public int color { get; set; }
  public DiscordAuthor author { get; set; }
  public DiscordImage thumbnail { get; set; }
  public List<DiscordField> fields { get; set; }
  public DiscordFooter footer { get; set; }
  public DiscordImage image { get; set; }
}

internal sealed class DiscordAuthor
{
  public string name { get; set; }
  public string icon_url { get; set; }
}

internal sealed class DiscordImage
{
  public string url { get; set; }
}

internal sealed class DiscordField
{
  public string name { get; set; }
  public string value { get; set; }
  public bool inline { get; set; }
}

internal sealed class DiscordFooter
{
  public string text { get; set; }
}

// ------------------------ Discord logic ------------------------

/// <summary>Entry point: fire-and-forget dispatch, builds payload and posts to each configured webhook.</summary>
public static class Discord
{
  private static readonly HttpClient Client = new();
  private static readonly ConcurrentDictionary<string, byte> WarnedKeys = new();

  // ------------------------ Entry point ------------------------

  public static void Send(WebhookEvents ev, Dictionary<string, string> eventData)
  {
    _ = Task.Run(async () =>
    {
      int count = WebhookConfigs.MaxWebhookCount?.Value ?? 1;
      for (int i = 1; i <= count; i++)
      {
        var cfg = WebhookConfigs.Get(i);
        if (cfg == null) continue;

        // per-event URL override (PlayerShout) falls back to the group URL
        string url = ev == WebhookEvents.PlayerShout && !string.IsNullOrEmpty(cfg.PlayerShoutWebhookURL?.Value)
                      ? cfg.PlayerShoutWebhookURL.Value
                      : cfg.WebhookURL?.Value;

        if (string.IsNullOrEmpty(url) || (cfg.Events != null && (cfg.Events.Value & ev) == 0))
          continue;

        if (!IsValidWebhookUrl(url))
        {
          WarnOnce($"url:{i}", $"Webhook {i} URL is malformed — fix it in the config.");
          continue;
        }

        if (cfg.MessageFormat?.Value == WebhookMessageFormat.Basic)
          await SendBasic(i, cfg, ev, eventData, url);
        else
          await SendAdvanced(i, cfg, ev, eventData, url);
      }
    });
  }

  // ------------------------ Basic ------------------------

  private static async Task SendBasic(int idx, WebhookConfig cfg, WebhookEvents ev, Dictionary<string, string> data, string url)
  {
    string template = WebhookConfigs.GetTemplate(idx, ev);
    string message = ApplyTemplate(template, data);
    if (ev == WebhookEvents.PlayerShout)
      message = StripServerLabel(message, data);
    if (string.IsNullOrEmpty(message))
      message = $"Event: {ev}";

    // Split anything that would blow past the 2000-char Basic limit.
    // Each chunk is sent as its own POST, with a brief pause between chunks.
    const int BasicLimit = 1950; // leave room for the prefix
    var parts = SplitForLimit(message, BasicLimit);

    for (int i = 0; i < parts.Count; i++)
    {
      var basicPayload = new DiscordPayload { content = parts[i] };
      ApplyIdentity(basicPayload, cfg);

      await PostJson(idx, url, JSON.ToJSON(basicPayload));

      // Brief pause between chunks of the same message
      if (i < parts.Count - 1)
        await Task.Delay(500);
    }
  }

  // ------------------------ Advanced ------------------------

  private static async Task SendAdvanced(int idx, WebhookConfig cfg, WebhookEvents ev, Dictionary<string, string> data, string url)
  {
    var ec = EventConfigs.Get(idx, ev);
    string template = WebhookConfigs.GetTemplate(idx, ev);
    string description = ApplyTemplate(template, data);
    if (ev == WebhookEvents.PlayerShout)
      description = StripServerLabel(description, data);
    if (string.IsNullOrEmpty(description))
      description = $"Event: {ev}";
    description = Clamp(description, 4096); // Advanced description hard cap

    string baseTitle = ec?.EventTitle?.Value ?? $"{ev} Event";

    var embed = BuildEmbed(idx, cfg, ev, data, description, baseTitle);
    var advPayload = new DiscordPayload { embeds = new List<DiscordEmbed> { embed } };
    ApplyIdentity(advPayload, cfg);

    await PostJson(idx, url, JSON.ToJSON(advPayload));
  }

  // ------------------------ Discord HTTP ------------------------

  // Per-URL lock plus a cooldown taken from a 429 response's Retry-After header
  private static readonly ConcurrentDictionary<string, SemaphoreSlim> UrlLocks = new();
  private static readonly ConcurrentDictionary<string, DateTime> CooldownUntil = new();

  private static async Task PostJson(int idx, string url, string json)
  {
    var sem = UrlLocks.GetOrAdd(url, _ => new SemaphoreSlim(1, 1));
    await sem.WaitAsync();
    try
    {
      // Wait until our self-imposed cooldown for this URL expires
      if (CooldownUntil.TryGetValue(url, out var until))
      {
        var wait = until - DateTime.UtcNow;
        if (wait > TimeSpan.Zero) await Task.Delay(wait);
      }

      var content = new StringContent(json, Encoding.UTF8, "application/json");
      var resp = await Client.PostAsync(url, content);

      if (resp.IsSuccessStatusCode) return;

      switch ((int)resp.StatusCode)
      {
        case 429: // rate limited — honour Retry-After
          var retry = resp.Headers.RetryAfter?.Delta
                     ?? resp.Headers.RetryAfter?.Date - DateTime.UtcNow
                     ?? TimeSpan.FromSeconds(2);
          CooldownUntil[url] = DateTime.UtcNow + retry;
          break; // next attempt waits the cooldown
        case 401: case 403:
          WarnOnce($"auth:{idx}", $"Webhook {idx} rejected (auth/permissions) — check the URL token or channel permissions.");
          break;
        case 404:
          WarnOnce($"404:{idx}", $"Webhook {idx} returned 404 — the webhook URL may have been deleted.");
          break;
        case 400:
          WarnOnce($"400:{idx}", $"Webhook {idx} returned 400 — payload rejected by Discord.");
          break;
      }
    }
    catch (HttpRequestException) { /* network blip — drop quietly */ }
    catch (TaskCanceledException) { /* timeout — drop quietly */ }
    finally { sem.Release(); }
  }

  private static void WarnOnce(string key, string message)
  {
    if (WarnedKeys.TryAdd(key, 0))
      UltimateServerControlLogger.LogWarning(message);
  }

  public static bool IsValidWebhookUrl(string url)
  {
    // Discord webhook URLs look like https://discord.com/api/webhooks/{id}/{token}.
    // We require the canonical domain + path so SSRF-style payloads can't redirect
    // event data to an internal service or third party.
    return Uri.TryCreate(url, UriKind.Absolute, out var u)
        && u.Scheme == Uri.UriSchemeHttps
        && u.Host.Equals("discord.com", StringComparison.OrdinalIgnoreCase)
        && u.AbsolutePath.StartsWith("/api/webhooks/", StringComparison.Ordinal);
  }

  private static bool IsValidUrl(string url)
  {
    if (string.IsNullOrEmpty(url)) return false;
    return Uri.TryCreate(url, UriKind.Absolute, out var u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);
  }

  // ------------------------ Message length helpers ------------------------

  // Discord rejects any message > 2000 chars, and embed fields/title/description have their own caps.
  private static string Clamp(string s, int max)
  {
    if (string.IsNullOrEmpty(s) || s.Length <= max) return s;
    return s.Substring(0, max - 3) + "...";
  }

  // Discord regex compiled once — matches $Token, ${Token}, $0, $1, $2, ...
  private static readonly Regex TemplateRegex =
      new Regex(@"\$(?:\{(\w+)\}|(\d+)|(\w+))", RegexOptions.Compiled);

  private static string ApplyTemplate(string template, Dictionary<string, string> data)
  {
    if (string.IsNullOrEmpty(template)) return template;

    // Positional values in the dictionary's order, referenced as $1, $2, ...
    var values = data.Values.ToArray();

    return TemplateRegex.Replace(template, m =>
    {
      // ${Token}
      if (m.Groups[1].Success && data.TryGetValue(m.Groups[1].Value, out var named))
        return NeutralizeMentions(named);

      // $N positional
      if (m.Groups[2].Success && int.TryParse(m.Groups[2].Value, out var n)
          && n >= 1 && n <= values.Length)
        return NeutralizeMentions(values[n - 1]);

      // $Token
      if (m.Groups[3].Success && data.TryGetValue(m.Groups[3].Value, out var shortKey))
        return NeutralizeMentions(shortKey);

      return m.Value;
    });
  }

  // Event values are shown as written; a zero-width space after '@' keeps them
  // from turning into @everyone/@here, user or role mentions in the channel.
  private static string NeutralizeMentions(string s)
  {
    if (string.IsNullOrEmpty(s)) return s;
    return s.Replace("@", "@\u200B");
  }

  // Strips the "Server " label from shout messages unless both a non-server
  // source and a player name are set.
  private static string StripServerLabel(string message, Dictionary<string, string> data)
  {
    data.TryGetValue("Source", out var src);
    data.TryGetValue("PlayerName", out var name);
    if (!string.IsNullOrEmpty(src) && !string.IsNullOrEmpty(name) && src != "Server")
      return message;

    return message
      .Replace("📢 **Server ", "📢 **")
      .Replace("📢 ** Server ", "📢 ** ")
      .Replace(" Server ", " ");
  }

  // Splits a message into chunks of at most `limit` chars, cutting at fixed positions.
  // Adds a "[Part N/M]" prefix to every chunk so followers can tell where it picked up.
  private static List<string> SplitForLimit(string message, int limit)
  {
    if (message.Length <= limit) return new List<string> { message };

    var parts = new List<string>();
    int total = (int)Math.Ceiling(message.Length / (double)limit);
    int part = 1;
    for (int pos = 0; pos < message.Length; pos += limit)
    {
      int len = Math.Min(limit, message.Length - pos);
      parts.Add($"[Part {part}/{total}] {message.Substring(pos, len)}");
      part++;
    }
    return parts;
  }

  // ------------------------ Embed builder ------------------------

  // Display-name and avatar overrides for the webhook identity. Allows each
  // server/group to look different in the channel without Discord's webhook
  // immutability getting in the way.
  private static void ApplyIdentity(DiscordPayload payload, WebhookConfig cfg)
  {
    string name = cfg.WebhookName?.Value;
    if (!string.IsNullOrEmpty(name))
      payload.username = name;

    string avatar = cfg.WebhookAvatar?.Value;
    if (!string.IsNullOrEmpty(avatar) && IsValidUrl(avatar))
      payload.avatar_url = avatar;
  }

  private static DiscordEmbed BuildEmbed(int idx, WebhookConfig cfg, WebhookEvents ev, Dictionary<string, string> data, string description, string baseTitle)
  {
    var ec = EventConfigs.Get(idx, ev);

    var embed = new DiscordEmbed
    {
      title       = Clamp(baseTitle, 256),
      description = description,
      color       = ec?.EventColor?.Value ?? cfg.DefaultEmbedColor?.Value ?? 0x3498DB,
    };

    // Author
    if (ec?.ShowEventAuthor?.Value ?? true)
    {
      string iconUrl = ec?.EventAuthorIconUrl?.Value ?? Defaults.AuthorIcon(ev);
      embed.author = new DiscordAuthor
      {
        name     = Clamp($"{ev} Event", 256),
        icon_url = IsValidUrl(iconUrl) ? iconUrl : ""
      };
    }

    // Thumbnail
    if (ec?.ShowEventThumbnail?.Value ?? cfg.DefaultThumbnail?.Value ?? false)
    {
      string thumb = ec?.EventThumbnailUrl?.Value ?? Defaults.Thumbnail(ev);
      embed.thumbnail = new DiscordImage { url = IsValidUrl(thumb) ? thumb : "" };
    }

    // Grid fields — only emitted when at least one is set
    if (ec?.ShowEventFieldLabels?.Value ?? cfg.ShowField?.Value ?? false)
    {
      var gridFields = BuildFields(ev, data);
      if (gridFields.Count > 0)
        embed.fields = gridFields;
    }

    // Footer
    if (ec?.ShowEventFooter?.Value ?? cfg.DefaultFooter?.Value ?? true)
    {
      string footer = ec?.EventFooterText?.Value ?? $"Valheim Server - {ev} Event";
      embed.footer = new DiscordFooter { text = Clamp(footer, 2048) };
    }

    // Image
    if (ec?.ShowEventImage?.Value ?? cfg.DefaultImage?.Value ?? false)
    {
      string url = ec?.EventImageURL?.Value ?? Defaults.Image(ev);
      if (IsValidUrl(url))
        embed.image = new DiscordImage { url = url };
    }

    return embed;
  }

  // ------------------------ Per-event field presets ------------------------

  private static List<DiscordField> BuildFields(WebhookEvents ev, Dictionary<string, string> data)
  {
    var fields = new List<DiscordField>();

    void Add(string key, string label)
    {
      if (!data.TryGetValue(key, out var v) || string.IsNullOrEmpty(v)) return;
      fields.Add(new DiscordField
      {
        name   = Clamp(label, 256),
        value  = Clamp(v, 1024),
        inline = true
      });
    }

    switch (ev)
    {
      case WebhookEvents.ServerStart:
        Add("ServerName", "Server Name");
        Add("Version",    "Version");
        break;
      case WebhookEvents.ServerStop:
      case WebhookEvents.ServerSave:
        Add("ServerName", "Server Name");
        break;
      case WebhookEvents.EventStart:
      case WebhookEvents.EventStop:
        Add("EventName", "Event");
        Add("EventKey",  "Event Key");
        break;
      case WebhookEvents.PlayerJoin:
      case WebhookEvents.PlayerLeave:
        Add("PlayerName", "Player");
        Add("SteamId",    "Steam ID");
        break;
      case WebhookEvents.PlayerShout:
        Add("Source",     "Source");
        Add("PlayerName", "Player");
        Add("Message",    "Message");
        break;
      case WebhookEvents.PlayerPing:
        Add("PlayerName", "Player");
        Add("Location",   "Location");
        break;
      case WebhookEvents.PlayerDeath:
        Add("PlayerName", "Player");
        Add("KillerName", "Killed By");
        break;
      case WebhookEvents.NewDayNumber:
        Add("Day", "Day");
        break;
    }

    return fields;
  }
}
