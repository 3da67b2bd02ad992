// Stand-in for Steamworks.FriendGameInfo_t: the game a friend is playing and the lobby they are in.
namespace Steamworks
{
    public struct FriendGameInfo_t
    {
        public CGameID m_gameID;
        public CSteamID m_steamIDLobby;
    }
}
