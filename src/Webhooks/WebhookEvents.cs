using System;

namespace UltimateServerControl.Webhooks;

/// <summary>
/// Game events a webhook set can report; one bit each, in Defaults.IndexOf order.
/// </summary>
[Flags]
public enum WebhookEvents
{
    None = 0,
    ServerStart = 1 << 0,
    ServerStop = 1 << 1,
    ServerSave = 1 << 2,
    EventStart = 1 << 3,
    EventStop = 1 << 4,
    PlayerJoin = 1 << 5,
    PlayerLeave = 1 << 6,
    PlayerShout = 1 << 7,
    PlayerPing = 1 << 8,
    PlayerDeath = 1 << 9,
    NewDayNumber = 1 << 10
}

public enum WebhookMessageFormat
{
    Basic,
    Advanced
}
