// Stand-in for the Steamworks lobby callback structs (LobbyCreated_t, LobbyEnter_t, LobbyMatchList_t, LobbyDataUpdate_t, LobbyInvite_t, GameLobbyJoinRequested_t).
namespace Steamworks
{
    /// <summary>Result of SteamMatchmaking.CreateLobby.</summary>
    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    /// <summary>Result of SteamMatchmaking.JoinLobby; m_EChatRoomEnterResponse is 1 on success, 2 if the lobby is gone, 4 if full, 5 if it refuses joins.</summary>
    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        public uint m_EChatRoomEnterResponse;
    }

    /// <summary>Result of SteamMatchmaking.RequestLobbyList.</summary>
    public struct LobbyMatchList_t
    {
        public uint m_nLobbiesMatching;
    }

    /// <summary>Sent when a lobby's data changed or was requested; m_bSuccess is 0 when the lobby does not exist.</summary>
    public struct LobbyDataUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        public byte m_bSuccess;
    }

    /// <summary>Sent by the Steam client when a friend invites the user to a lobby.</summary>
    public struct LobbyInvite_t
    {
        public ulong m_ulSteamIDLobby;
    }

    /// <summary>Sent by the Steam client when the user accepts a lobby invite or joins a friend from the friends list.</summary>
    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
    }
}
