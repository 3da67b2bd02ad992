/*
 * Exercises the game's lifecycle on a host made by TestWorld.Host: joining, map changes that wait
 * for every client's MapLoaded, ending the game, kicking, returning to the lobby, and checkpoint
 * priority. The constructor registers a "Map" scene holding a Spawnpoint at (5, 0, 5) and an empty
 * MainMenu, so map loads and returns to the menu have content. HostOnMap is the shared setup for
 * tests that need a game already on the map. Results are read from
 * NetworkManager.networkSceneName, the players list and messages recorded by RemoteClient.
 */
using Mirror;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class J03_GameLifecycleTests
    {
        public J03_GameLifecycleTests()
        {
            TestWorld.Fresh();
            // The spawnpoint's x of 5 is what the host's position is checked against after a map
            // change.
            Driver.RegisterScene("Map", () => new GameObject("Spawn") { transform = { position = new Vector3(5, 0, 5) } }.AddComponent<Spawnpoint>());
            Driver.RegisterScene("MainMenu", () => { });
        }

        /// The host alone on "Map", everyone ready.
        static HostedGame HostOnMap()
        {
            HostedGame game = TestWorld.Host();
            MultiplayerNetworkManager.ChangeMap("Map");
            // Six seconds of simulated time for the load and ready round with only the host.
            Driver.RunFor(6);
            return game;
        }

        static void KillEveryone()
        {
            foreach (PlayerController player in PlayerController.AllPlayers.ToArray())
            {
                // 500 damage with multiplier 1 is enough to leave each player dead. The list is
                // copied first because it may change while players die.
                player.TakeDamageOnServer(new DamageContext { damage = 500, backroomsDeMultiplier = 1 });
            }
        }

        [Fact]
        public void J03_HostAndJoin()
        {
            SteamStandIn.SetRunning(76561198000000001, "Hosty");
            SteamAPI.Init();
            // Set before the guest joins; the guest's lastSafePosition starts from it.
            MultiplayerNetworkManager.spawnPoint = new Vector3(1, 2, 3);
            HostedGame game = TestWorld.Host();
            // The host is connection 0, so the first guest gets connId 1 and playerIndex 1.
            PlayerController guest = game.Join(42, "Guest");
            Driver.Step(60);

            Assert.Equal("Hosty", game.Local.PlayerData.username);
            Assert.Equal(76561198000000001ul, game.Local.PlayerData.steamId);
            Assert.Equal("Player [connId=0]", game.Local.name);
            Assert.Equal("Guest", guest.PlayerData.username);
            Assert.Equal("Player [connId=1]", guest.name);
            Assert.Equal(1, guest.playerIndex);
            Assert.Equal(new Vector3(1, 2, 3), guest.data.lastSafePosition);
            Assert.Equal(2, PlayerController.AllPlayers.Count);
        }

        [Fact]
        public void ChangeMapWaitsForEveryClientThenUnloadsTheLobby()
        {
            HostedGame game = TestWorld.Host();
            game.Join(2, "Guest");
            RemoteClient guest = game.Remotes[0];
            // Set before the map change to show that the change resets money to 0.
            WorldServer.Instance.Money = 50;
            int loaded = 0;
            System.Action count = () => loaded++;
            MultiplayerNetworkManager.OnMapLoaded.SubscribeToEvent(count);
            // Reset after subscribing, so only loads that happen from here on are counted.
            loaded = 0;

            // A repeated map change and a blank map name are both ignored: the guest gets a single
            // CustomSceneChange.
            MultiplayerNetworkManager.ChangeMap("Map");
            MultiplayerNetworkManager.ChangeMap("Map");
            MultiplayerNetworkManager.ChangeMap(" ");
            Driver.RunFor(3);
            Assert.Equal(0, WorldServer.Instance.Money);
            Assert.Equal("Map", SceneManager.GetActiveScene().name);
            Assert.Equal(5, game.Local.transform.position.x);
            Assert.Single(guest.Received<CustomSceneChange>());
            // No EveryoneIsReady yet, since the guest has not reported MapLoaded. The host stays
            // behind the black screen meanwhile.
            Assert.Empty(guest.Received<EveryoneIsReady>());
            Assert.True(game.Local.StoppedByBlackScreen);

            // The guest's MapLoaded completes the round. EveryoneIsReady then names InGame to
            // unload, the black screen lifts and OnMapLoaded fires once.
            guest.Send(new MapLoaded());
            Driver.RunFor(3);
            MultiplayerNetworkManager.OnMapLoaded.UnsubscribeToEvent(count);
            Assert.Equal("InGame", guest.Received<EveryoneIsReady>()[0].sceneToUnload);
            Assert.False(SceneManager.GetSceneByName("InGame").IsValid());
            Assert.False(game.Local.StoppedByBlackScreen);
            Assert.Equal(1, loaded);
        }

        [Fact]
        public void AWinEndsTheGameOnceAndCannotBeCancelled()
        {
            // EndGame is refused before any map is hosted.
            Assert.False(MultiplayerNetworkManager.EndGame(false));
            HostOnMap();
            // On the map, EndGame(true) is refused while EndGame(false) succeeds once, and a
            // second call is refused.
            Assert.False(MultiplayerNetworkManager.EndGame(true));

            Assert.True(MultiplayerNetworkManager.EndGame(false));
            Assert.False(MultiplayerNetworkManager.EndGame(false));
            // Cancelling has no effect here. The scene stays Map at 4.9 s and is InGame by 5.9 s.
            MultiplayerNetworkManager.CancelEndGame();
            Driver.RunFor(4.9f);
            Assert.Equal("Map", NetworkManager.networkSceneName);
            Driver.RunFor(1);
            Assert.Equal("InGame", NetworkManager.networkSceneName);
        }

        [Fact]
        public void EveryoneDeadEndsTheGameUnlessCancelled()
        {
            HostOnMap();
            KillEveryone();
            // Killing every player starts the game's end, but CancelEndGame keeps the game on Map
            // 7 s later.
            Assert.True(MultiplayerNetworkManager.IsGameFinishing);
            MultiplayerNetworkManager.CancelEndGame();
            Driver.RunFor(7);
            Assert.Equal("Map", NetworkManager.networkSceneName);
        }

        [Fact]
        public void KickSendsTheMessageThenDisconnects()
        {
            HostedGame game = TestWorld.Host();
            game.Join(2, "Guest");
            RemoteClient guest = game.Remotes[0];

            // The kick message arrives next frame while the player still exists. The disconnect
            // and removal follow within a second.
            MultiplayerNetworkManager.KickPlayer(guest.connection);
            Driver.Step();
            Assert.Single(guest.Received<KickMessage>());
            Assert.Equal(2, PlayerController.AllPlayers.Count);
            Driver.RunFor(1);
            Assert.Single(PlayerController.AllPlayers);
            Assert.False(NetworkServer.connections.ContainsKey(guest.connection.connectionId));
        }

        [Fact]
        public void AKickedClientGoesToTheMainMenuWithAPopup()
        {
            TestWorld.Host();
            var returnToLobby = (GameObject)TestWorld.Get(InGameUI.Instance, "returnToLobbyButton");
            Assert.True(returnToLobby.activeSelf);
            // The host's own client is sent a kick through the local connection. Within 0.2 s the
            // server has stopped, MainMenu is loaded and a popup is shown.
            NetworkServer.localConnection.Send(new KickMessage());
            Driver.RunFor(0.2f);
            Assert.False(NetworkServer.active);
            // Stopping the host raises OnServerStop, which hides the host's return-to-lobby button.
            Assert.False(returnToLobby.activeSelf);
            Assert.True(SceneManager.GetSceneByName("MainMenu").IsValid());
            Assert.Equal(1, InitUI.PopupManager.GetPopupCount);
        }

        [Fact]
        public void ReturnToLobbyKillsEveryoneAndGoesBack()
        {
            HostedGame game = TestWorld.Host();
            // Refused while the host is still in the lobby scene.
            Assert.False(MultiplayerNetworkManager.ReturnToLobby());
            MultiplayerNetworkManager.ChangeMap("Map");
            Driver.RunFor(6);
            game.Local.InCutscene = true;
            // Refused while the local player is in a cutscene.
            Assert.False(MultiplayerNetworkManager.ReturnToLobby());
            game.Local.InCutscene = false;

            // Accepted on the map. The local player is dead next frame and the scene is InGame a
            // second later.
            Assert.True(MultiplayerNetworkManager.ReturnToLobby());
            Driver.Step();
            Assert.True(game.Local.IsDead);
            Driver.RunFor(1);
            Assert.Equal("InGame", NetworkManager.networkSceneName);
        }

        [Fact]
        public void ACheckpointOfLowerPriorityIsRejected()
        {
            // Builds a checkpoint by setting its private transform and priority fields.
            Checkpoint Make(int priority, Vector3 at)
            {
                var go = new GameObject("Checkpoint");
                go.transform.position = at;
                var checkpoint = go.AddComponent<Checkpoint>();
                TestWorld.Set(checkpoint, "checkpointTransform", go.transform);
                TestWorld.Set(checkpoint, "priority", priority);
                return checkpoint;
            }

            Make(2, Vector3.one).Activate();
            // Priority 1 after priority 2 is rejected, so the spawn point stays at (1, 1, 1). A
            // second priority 2 is accepted, so equal priority replaces.
            Make(1, Vector3.up).Activate();
            Assert.Equal(Vector3.one, MultiplayerNetworkManager.spawnPoint);
            Make(2, Vector3.right).Activate();
            Assert.Equal(Vector3.right, MultiplayerNetworkManager.spawnPoint);
        }
    }
}
