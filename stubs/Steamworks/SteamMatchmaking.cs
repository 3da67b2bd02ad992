// Stand-in for Steamworks.SteamMatchmaking: lobbies created, listed, joined and left within this process.
using System.Linq;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        /// <summary>The creator is the lobby's owner and first member; the result is delivered as LobbyCreated_t.</summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            if (!StandIn.Initialized)
            {
                return SteamAPICall_t.Invalid;
            }
            var id = StandIn.NewLobbyId();
            var lobby = new StandIn.Lobby { Type = eLobbyType, MemberLimit = cMaxMembers };
            lobby.Members.Add(StandIn.User);
            StandIn.Lobbies.Add(id, lobby);
            return StandIn.PostResult(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id.m_SteamID });
        }

        /// <summary>Joins a lobby that exists, has room and takes joins; the outcome is delivered as LobbyEnter_t.</summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            if (!StandIn.Initialized)
            {
                return SteamAPICall_t.Invalid;
            }
            var lobby = StandIn.FindLobby(steamIDLobby);
            uint response = 1;
            if (lobby == null)
            {
                response = 2;
            }
            else if (!lobby.Members.Contains(StandIn.User))
            {
                if (lobby.Members.Count >= lobby.MemberLimit)
                {
                    response = 4;
                }
                else if (!lobby.Joinable)
                {
                    response = 5;
                }
                else
                {
                    lobby.Members.Add(StandIn.User);
                }
            }
            return StandIn.PostResult(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = response });
        }

        /// <summary>The next member becomes owner; the last one out closes the lobby.</summary>
        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            var lobby = StandIn.FindLobby(steamIDLobby);
            if (lobby != null && lobby.Members.Remove(StandIn.User) && lobby.Members.Count == 0)
            {
                StandIn.Lobbies.Remove(steamIDLobby);
            }
        }

        /// <summary>Answers with LobbyDataUpdate_t, unsuccessful when there is no such lobby.</summary>
        public static bool RequestLobbyData(CSteamID steamIDLobby)
        {
            if (!StandIn.Initialized || !steamIDLobby.IsValid())
            {
                return false;
            }
            byte success = (byte)(StandIn.FindLobby(steamIDLobby) != null ? 1 : 0);
            StandIn.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_bSuccess = success });
            return true;
        }

        /// <summary>0 for a lobby whose data is not known.</summary>
        public static int GetLobbyMemberLimit(CSteamID steamIDLobby)
        {
            return StandIn.FindLobby(steamIDLobby)?.MemberLimit ?? 0;
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            return StandIn.FindLobby(steamIDLobby)?.Members.Count ?? 0;
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            var lobby = StandIn.FindLobby(steamIDLobby);
            return lobby != null ? lobby.Members[0] : CSteamID.Nil;
        }

        /// <summary>Only the owner may set data; members are told with LobbyDataUpdate_t.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            var lobby = StandIn.FindLobby(steamIDLobby);
            if (lobby == null || lobby.Members[0] != StandIn.User)
            {
                return false;
            }
            lobby.Data[pchKey] = pchValue;
            StandIn.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_bSuccess = 1 });
            return true;
        }

        /// <summary>"" when the key is not set.</summary>
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            var lobby = StandIn.FindLobby(steamIDLobby);
            return lobby != null && lobby.Data.TryGetValue(pchKey, out var value) ? value : "";
        }

        /// <summary>Only the owner may close or open the lobby to joins and searches.</summary>
        public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
        {
            var lobby = StandIn.FindLobby(steamIDLobby);
            if (lobby == null || lobby.Members[0] != StandIn.User)
            {
                return false;
            }
            lobby.Joinable = bLobbyJoinable;
            return true;
        }

        /// <summary>Every lobby here is in this process, so no distance filter leaves one out.</summary>
        public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter eLobbyDistanceFilter)
        {
        }

        /// <summary>Lists the public lobbies that take joins, oldest first; the count is delivered as LobbyMatchList_t.</summary>
        public static SteamAPICall_t RequestLobbyList()
        {
            if (!StandIn.Initialized)
            {
                return SteamAPICall_t.Invalid;
            }
            StandIn.LobbyList.Clear();
            StandIn.LobbyList.AddRange(StandIn.Lobbies
                .Where(pair => pair.Value.Type == ELobbyType.k_ELobbyTypePublic && pair.Value.Joinable)
                .Select(pair => pair.Key)
                .OrderBy(id => id.m_SteamID));
            return StandIn.PostResult(new LobbyMatchList_t { m_nLobbiesMatching = (uint)StandIn.LobbyList.Count });
        }

        /// <summary>A lobby of the last list; Nil outside it.</summary>
        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            bool inList = StandIn.Initialized && iLobby >= 0 && iLobby < StandIn.LobbyList.Count;
            return inList ? StandIn.LobbyList[iLobby] : CSteamID.Nil;
        }
    }
}
