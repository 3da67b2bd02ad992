using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class J02_MainMenuTests
    {
        /// <summary>
        /// The test's own Steam ID, which OthersLobby switches back to after acting as the other
        /// user.
        /// </summary>
        const ulong Me = 76561198000000001;

        public J02_MainMenuTests()
        {
            TestWorld.Fresh();
        }

        static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).IsValid();

        /// <summary>The program booted with Steam running, at its main menu; the NetworkManager holds the player prefab.</summary>
        static MainMenuManager AtMainMenu(string persona)
        {
            SteamStandIn.SetRunning(Me, persona);
            Program.Boot();
            // The Players scene gets a TPSCamera when loaded, as hosting and joining load that
            // scene.
            Driver.RegisterScene(App.SCENE_PLAYERS, () => TestWorld.Scene<TPSCamera>("TPSCamera"));
            // The same splash skip as in J01: a few frames, Submit, then half a second.
            Driver.Step(3);
            Driver.Press("Submit");
            Driver.RunFor(0.5f);
            // What the game reads in play besides the boot: the rest of the in-game UI and the player prefab.
            var hud = StaticInstance<InGameUI>.Instance;
            // Deactivating around the fill makes Unity run the HUD's disable and enable hooks
            // again, this time with the filled references.
            hud.gameObject.SetActive(false);
            TestWorld.Hud(TestWorld.Fill(hud, 2));
            hud.gameObject.SetActive(true);
            NetworkManager.singleton.playerPrefab = TestWorld.PlayerPrefab();
            return MainMenuManager.Instance;
        }

        /// <summary>
        /// Reaches the dropdown through its private field name and picks an option by index.
        /// </summary>
        static void Choose(MainMenuManager menu, string dropdown, int index) => ((TMP_Dropdown)TestWorld.Get(menu, dropdown)).value = index;

        [Fact]
        public void J02_HostingCreatesANamedSteamLobbyAndStartsTheHostInGame()
        {
            var menu = AtMainMenu("Bartholomew the Great");
            menu.Host_Btn();
            Choose(menu, "hostSettingsLobbyTypeDropdown", 1);
            Choose(menu, "hostSettingsPlayerCountDropdown", 2);
            // Pressed twice, yet only one popup is expected, so the second press does not start a
            // second host.
            menu.HostForReal_Btn();
            menu.HostForReal_Btn();
            Assert.Equal(1, InitUI.PopupManager.GetPopupCount);

            // Index 2 of the player count dropdown becomes a limit of 3, seen in the lobby member
            // limit, PLAYER_COUNT and maxConnections alike. The lobby name is the persona name.
            Driver.RunFor(2f);
            CSteamID lobby = SteamManager.CurrentLobby.Value;
            Assert.Equal("Bartholomew the Great", SteamMatchmaking.GetLobbyData(lobby, "name"));
            Assert.Equal(3, SteamMatchmaking.GetLobbyMemberLimit(lobby));
            Assert.Equal(3, MainMenuManager.PLAYER_COUNT);
            Assert.Equal(3, NetworkManager.singleton.maxConnections);
            Assert.IsType<Scenes.SteamTransport>(Transport.active);
            Assert.True(Loaded("InGame") && Loaded("Players") && !Loaded(App.SCENE_MAIN_MENU));
            Assert.True(NetworkServer.active && NetworkClient.active);
            Assert.True(PlayerController.PlayerClient.Enabled);
            Assert.Equal(0, InitUI.PopupManager.GetPopupCount);
        }

        /// <summary>A lobby another player opened (public, with this member limit), as this process's Steam sees it.</summary>
        static CSteamID OthersLobby(int limit)
        {
            // User 2 creates the lobby. The lobby list then holds it at index 0 for the test to
            // return.
            SteamStandIn.SetRunning(2, "Bora");
            SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, limit);
            SteamMatchmaking.RequestLobbyList();
            CSteamID lobby = SteamMatchmaking.GetLobbyByIndex(0);
            // Back to the test's own user, so the lobby belongs to someone else.
            SteamStandIn.SetRunning(Me, "Ayla");
            return lobby;
        }

        [Fact]
        public void ThePublicListShowsLobbiesAndAFullRoomIsNotJoined()
        {
            var menu = AtMainMenu("Ayla");
            // Limit 1 means the owner alone already fills the lobby.
            CSteamID lobby = OthersLobby(1);
            menu.JoinPublic_Open_Btn();
            Driver.Step();
            var row = ((Transform)TestWorld.Get(menu, "joinPublicParent")).GetComponentInChildren<JoinablePublicLobbyUI>();
            // This lobby was created without "name" data, and the row shows "Broken Lobby" for it;
            // members read "1/1".
            Assert.Equal("Broken Lobby", ((TMP_Text)TestWorld.Get(row, "nameText")).text);
            Assert.Equal("1/1", ((TMP_Text)TestWorld.Get(row, "membersText")).text);
            Assert.False(((GameObject)TestWorld.Get(menu, "noLobbiesFoundObject")).activeSelf);

            // Joining the full lobby gives one popup, leaves the member count at 1, and stays on
            // the main menu.
            row.Join_Btn();
            Driver.RunFor(1f);
            Assert.Equal(1, InitUI.PopupManager.GetPopupCount);
            Assert.Equal(1, SteamMatchmaking.GetNumLobbyMembers(lobby));
            Assert.True(Loaded(App.SCENE_MAIN_MENU));
        }

        [Fact]
        public void AnAcceptedInviteJoinsTheLobbyAndConnectsToItsOwner()
        {
            AtMainMenu("Ayla");
            CSteamID lobby = OthersLobby(4);
            SteamStandIn.Post(new LobbyInvite_t { m_ulSteamIDLobby = lobby.m_SteamID });
            Driver.Step();
            Assert.Equal(1, InitUI.PopupManager.GetPopupCount);

            // Enter accepts the invite popup. Two frames later the lobby has 2 members and the
            // network address is the owner's Steam ID, "2".
            Driver.Press("Enter");
            Driver.Step(2);
            Assert.Equal(2, SteamMatchmaking.GetNumLobbyMembers(lobby));
            Assert.Equal(lobby, SteamManager.CurrentLobby);
            Assert.Equal("2", NetworkManager.singleton.networkAddress);
            Assert.IsType<Scenes.SteamTransport>(Transport.active);
            Assert.True(((Button)TestWorld.Get(StaticInstance<InGameUI>.Instance, "inviteFriendsButton")).interactable);
        }

        [Fact]
        public void AnInviteToALobbyClosedToJoinsDoesNotStartTheGame()
        {
            AtMainMenu("Ayla");
            CSteamID lobby = OthersLobby(4);
            // The owner's game closed its lobby to joins (as a map change does) before the invite is accepted.
            SteamStandIn.SetRunning(2, "Bora");
            SteamMatchmaking.SetLobbyJoinable(lobby, false);
            SteamStandIn.SetRunning(Me, "Ayla");
            SteamStandIn.Post(new LobbyInvite_t { m_ulSteamIDLobby = lobby.m_SteamID });
            Driver.Step();

            Driver.Press("Enter");
            Driver.Step(2);
            // Accepting leaves no current lobby, no client, no popup and no InGame scene.
            Assert.Null(SteamManager.CurrentLobby);
            Assert.False(NetworkClient.active);
            Assert.Equal(0, InitUI.PopupManager.GetPopupCount);
            Assert.True(Loaded(App.SCENE_MAIN_MENU) && !Loaded("InGame"));
        }

        [Fact]
        public void ADirectJoinWithABlankAddressGoesToLocalhostOverTcp()
        {
            var menu = AtMainMenu("Ayla");
            ((TMP_InputField)TestWorld.Get(menu, "directJoinIPField")).text = " ";
            menu.JoinForRealDirect_Btn();
            Assert.Equal("localhost", NetworkManager.singleton.networkAddress);
            Assert.IsType<Scenes.TcpTransport>(Transport.active);
            Assert.False(((Button)TestWorld.Get(StaticInstance<InGameUI>.Instance, "inviteFriendsButton")).interactable);
        }

        [Fact]
        public void OneLobbyDataRequestIsPendingAtATime()
        {
            var menu = AtMainMenu("Ayla");
            var unknown = new CSteamID(0x0186000000000999);
            menu.JoinLobby(unknown);
            menu.JoinLobby(unknown);
            Driver.Step();
            Assert.Equal(1, InitUI.PopupManager.GetPopupCount);
        }
    }
}
