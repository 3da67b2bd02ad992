// Stand-in for the Steamworks enums src names (lobby types, results, friend flags, timeline modes ...), with Steam's values.
namespace Steamworks
{
    /// <summary>
    /// Steam's other lobby types, private (0) and invisible (3), have no member here, unlike
    /// Steamworks.NET, which names them.
    /// </summary>
    public enum ELobbyType
    {
        k_ELobbyTypeFriendsOnly = 1,
        k_ELobbyTypePublic = 2,
    }

    public enum ELobbyDistanceFilter
    {
        k_ELobbyDistanceFilterWorldwide = 3,
    }

    public enum EResult
    {
        k_EResultOK = 1,
    }

    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
    }

    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04,
    }

    public enum EActivateGameOverlayToWebPageMode
    {
        k_EActivateGameOverlayToWebPageMode_Default = 0,
    }

    public enum ETimelineGameMode
    {
        k_ETimelineGameMode_Playing = 1,
        k_ETimelineGameMode_Staging = 2,
        k_ETimelineGameMode_Menus = 3,
        k_ETimelineGameMode_LoadingScreen = 4,
    }

    public enum ETimelineEventClipPriority
    {
        k_ETimelineEventClipPriority_Standard = 2,
    }
}
