namespace UltimateServerControl.Core.Commands
{
    /// <summary>
    /// Command ids as the USC API sends them in CommandPacket.Command.
    /// </summary>
    public enum CommandPacketType
    {
        None = 0,
        Help = 1,
        AcceptServer = 2,
        LEAVE = 3,
        RCON = 4,
        AddAdminList = 5,
        AdminList = 6,
        Ban = 7,
        BanSteamID = 8,
        BanList = 9,
        AddWhitelist = 10,
        RemoveWhitelist = 11,
        Whitelist = 12,
        AddGlobalKey = 13,
        RemoveGlobalKey = 14,
        ShowGlobalKeys = 15,
        Say = 16,
        SayChat = 17,
        StartEvent = 18,
        StopEvent = 19,
        ShowPlayers = 20,
        Position = 21,
        Teleport = 22,
        Heal = 23,
        Damage = 24,
        Give = 25,
        Spawn = 26,
        ScanObject = 27,
        RemoveObjects = 28
    }
}
