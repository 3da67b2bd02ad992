/// <summary>
/// Names the popup kinds; values run from zero in declaration order, so inserting one renumbers
/// later members.
/// </summary>
public enum AllPopups
{
    InviteGame,
    UnknownError,
    Loading,
    SteamNotInitialized,
    SureYouWantToReturnToMenu,
    SureYouWantToDiscardChanges,
    SureYouWantToApplyTheseGraphicsChanges,
    SureYouWantToQuitGame,
    HostLeftGame,
    FullRoom,
    OldVersion,
    SureYouWantToKick,
    YouWereKicked,
    SureYouWantToReturnToLobby
}
