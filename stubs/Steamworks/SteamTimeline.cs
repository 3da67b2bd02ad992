// Stand-in for Steamworks.SteamTimeline: the game recording timeline; every call is recorded as a line of text in the stand-in state.
namespace Steamworks
{
    public static class SteamTimeline
    {
        public static void SetTimelineGameMode(ETimelineGameMode eMode)
        {
            Record($"mode {eMode}");
        }

        public static void SetTimelineStateDescription(string pchDescription, float flTimeDelta)
        {
            Record($"state {pchDescription}");
        }

        public static void ClearTimelineStateDescription(float flTimeDelta)
        {
            Record("clear");
        }

        public static void AddTimelineEvent(string pchIcon, string pchTitle, string pchDescription, uint unPriority, float flStartOffsetSeconds, float flDurationSeconds, ETimelineEventClipPriority ePossibleClip)
        {
            Record($"event {pchIcon} {pchTitle}: {pchDescription}");
        }

        private static void Record(string line)
        {
            if (StandIn.Initialized)
            {
                StandIn.Timeline.Add(line);
            }
        }
    }
}
