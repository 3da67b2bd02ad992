// Test hooks of the Steamworks stand-in (not part of Steamworks.NET): only a test's own call sets a Steam client running; nothing in the stand-in calls these.
namespace Steamworks
{
    public static class SteamStandIn
    {
        /// <summary>
        /// Sets a Steam client running with this user logged in, so the next SteamAPI.Init succeeds.
        /// Lobbies are kept, so a test may switch users to act as another player.
        /// </summary>
        public static void SetRunning(ulong steamId, string personaName, string language = "english")
        {
            StandIn.ClientRunning = true;
            StandIn.User = new CSteamID(steamId);
            StandIn.UserName = personaName;
            StandIn.Language = language;
        }

        /// <summary>Queues a callback that the Steam client would send (LobbyInvite_t, GameLobbyJoinRequested_t ...) for the next RunCallbacks.</summary>
        public static void Post<T>(T callback)
        {
            StandIn.Post(callback);
        }
    }
}
