// Stand-in for Steamworks.SteamUser: the logged-in user's id, or Nil while Steam is not initialized.
namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return StandIn.Initialized ? StandIn.User : CSteamID.Nil;
        }
    }
}
