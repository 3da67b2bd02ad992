// Stand-in for Steamworks.SteamClient: only the warning hook is set; this stand-in has no warnings to send.
namespace Steamworks
{
    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }
}
