// Stand-in for Steamworks.SteamAPI: start-up, shutdown and callback pumping of the Steam API (no Steam client here unless a test sets one).
namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>There is no Steam client to hand the start to, so the game never restarts through Steam.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return false;
        }

        /// <summary>Succeeds only when a test set a running client (SteamStandIn.SetRunning).</summary>
        public static bool Init()
        {
            StandIn.Initialized = StandIn.ClientRunning;
            return StandIn.Initialized;
        }

        public static void Shutdown()
        {
            StandIn.Initialized = false;
        }

        /// <summary>Delivers the queued call results and callbacks.</summary>
        public static void RunCallbacks()
        {
            if (StandIn.Initialized)
            {
                StandIn.RunCallbacks();
            }
        }
    }
}
