using System.Collections.Generic;

namespace UltimateServerControl.FakePlayer
{
    public class FakePlayerInfo
    {
        public UserInfo UserInfo { get; set; } = new();
    }

    /// <summary>
    /// The server's fake players, whose names chat messages can be sent under.
    /// </summary>
    public static class FakePlayerAPI
    {
        private static readonly List<FakePlayerInfo> Players = new();

        public static int GetPlayerCount()
        {
            return Players.Count;
        }

        public static IEnumerable<FakePlayerInfo> GetAllPlayers()
        {
            return Players;
        }
    }
}
