// Stand-in for Steamworks.SteamUserStats: achievements, held in memory for the local user.
namespace Steamworks
{
    public static class SteamUserStats
    {
        public static bool SetAchievement(string pchName)
        {
            if (StandIn.Initialized)
            {
                StandIn.Achievements.Add(pchName);
            }
            return StandIn.Initialized;
        }

        /// <summary>Nothing to upload: the achievements are already held.</summary>
        public static bool StoreStats()
        {
            return StandIn.Initialized;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = StandIn.Initialized && StandIn.Achievements.Contains(pchName);
            return StandIn.Initialized;
        }
    }
}
