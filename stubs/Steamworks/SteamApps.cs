// Stand-in for Steamworks.SteamApps: the game's language as chosen in the Steam client.
namespace Steamworks
{
    public static class SteamApps
    {
        /// <summary>The language the test set with the running client; empty while Steam is not initialized.</summary>
        public static string GetCurrentGameLanguage()
        {
            return StandIn.Initialized ? StandIn.Language : "";
        }
    }
}
