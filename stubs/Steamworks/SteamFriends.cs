// Stand-in for Steamworks.SteamFriends: the local user's name, an empty friends list, no avatars; overlays do not open.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return StandIn.Initialized ? StandIn.UserName : "";
        }

        /// <summary>Only the local user is known by name.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return StandIn.Initialized && steamIDFriend == StandIn.User ? StandIn.UserName : "";
        }

        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return CSteamID.Nil;
        }

        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            pFriendGameInfo = new FriendGameInfo_t();
            return false;
        }

        /// <summary>0: the user has no avatar image.</summary>
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
        }

        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode)
        {
        }
    }
}
