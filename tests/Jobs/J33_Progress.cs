/*
 * Tests for progress and other features that persist: finishing a map, the clue board that gates
 * maps, enemy log notes, the Christmas managers and gifts, and Steam achievements. The constructor
 * resets the world, loads the save, hosts a game, places it on a map and spawns a GameFinisher. It
 * also subscribes to the static GameFinisher.OnMapComplete event, which records the finished
 * scene's name in `completed` for the tests to check.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J33_ProgressTests
    {
        readonly PlayerController me;
        readonly GameFinisher finisher;
        /// <summary>
        /// Stays null unless OnMapComplete fires during the test.
        /// </summary>
        string completed;

        public J33_ProgressTests()
        {
            TestWorld.Fresh();
            SaveSocket.Load();
            me = TestWorld.Host().Local;
            TestWorld.OnMap();
            var go = InteractableWorld.Net("Finish");
            finisher = go.AddComponent<GameFinisher>();
            Mirror.NetworkServer.Spawn(go);
            // The handler is static, so it is attached by every test instance.
            GameFinisher.OnMapComplete += Completed;
        }

        void Completed(string scene) => completed = scene;

        [Fact]
        public void J33_GameFinisher_SavesTheFinishedMap_RaisesCompletion_AndEndsTheGame()
        {
            // Finishing raises completion for the current scene, "Map", adds it to the in-memory
            // save and writes it to finished.json under the persistent data path.
            finisher.Activate();
            Assert.Equal("Map", completed);
            Assert.Contains("Map", SaveSocket.CurrentSave.finishedMaps);
            Assert.Contains("Map", File.ReadAllText(Application.persistentDataPath + "/finished.json"));
            // About five seconds after finishing, the game reaches the end-game point of no
            // return, and the player is still alive.
            Driver.RunFor(5.1f);
            Assert.True(MultiplayerNetworkManager.ReachedEndGamePointOfNoReturn);
            Assert.False(me.IsDead);
        }

        [Fact]
        public void J33_GameFinisher_KillEverybody_KillsInsteadOfCompleting()
        {
            // With KillEverybody set, Activate kills the player and raises no completion.
            finisher.KillEverybody = true;
            finisher.Activate();
            Assert.True(me.IsDead);
            Assert.Null(completed);
        }

        [Fact]
        public void J33_ClueBoard_LocksUnfinishedRequirements_SaysWhyNot_AndTheHostStartsAnUnlockedMap()
        {
            // Registers these language keys so the shown info text can be compared with the key
            // itself.
            TestWorld.Language("map_tba", "map_locked", "ingame_cantwithchaosmode");
            var go = InteractableWorld.Net("Board");
            go.SetActive(false);
            var board = go.AddComponent<ClueBoard>();
            GameObject shown = go.Child("ForestPhoto");
            // Each level gets a ClueBoardItem child named after the map, a list of required scene
            // paths, a per-client event and a MassActivation. That MassActivation shows the photo
            // only when `shows` is not null.
            MapRequirement Level(string map, string shows, params string[] scenes)
            {
                var item = go.Child<ClueBoardItem>(map);
                item.MapName = map;
                return new MapRequirement
                {
                    requirements = scenes, boardItem = item,
                    activateIfRequirementIsReached = go.Child<ClientsideUnityEventOnActivation>("On" + map).Set("actionOnThisClient", new UnityEngine.Events.UnityEvent()),
                    massActivation = go.Child<MassActivation>("Show" + map).Set("objects", shows == null ? new GameObject[0] : new[] { shown }).Set("inverseObjects", new GameObject[0]),
                };
            }
            // Forest has no requirements. Cave requires Forest's scene path. "tba" has none, and
            // its name alone makes it answer map_tba.
            MapRequirement[] levels = { Level("Forest", "photo"), Level("Cave", null, "Assets/Scenes/Forest.unity"), Level("tba", null) };
            board.Set("requiredMapsForLevels", levels);
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
            // Forest is unlocked. Cave is locked because Forest is not in the finished maps.
            Assert.Equal(new[] { false, true }, new[] { levels[0].boardItem.IsLocked, levels[1].boardItem.IsLocked });
            // Forest is reached, so its MassActivation shows the photo.
            Assert.True(shown.activeSelf);

            // The "tba" item answers map_tba and the locked Cave answers map_locked.
            foreach (var (item, info) in new[] { (2, "map_tba"), (1, "map_locked") })
            {
                levels[item].boardItem.Interact(me);
                Assert.Equal(info, ItemWorld.InfoText);
                Driver.RunFor(3.1f);
            }
            // While chaos is above zero, even an unlocked map refuses to start. Chaos is reset
            // right after the interaction so the final start can succeed.
            WorldServer.ChaosValueNormalized = 0.5f;
            levels[0].boardItem.Interact(me);
            WorldServer.ChaosValueNormalized = 0;
            Assert.Equal("ingame_cantwithchaosmode", ItemWorld.InfoText);

            // Registers a loadable "Forest" scene with an empty setup, so the host's start can
            // switch to it.
            Driver.RegisterScene("Forest", () => { });
            levels[0].boardItem.Interact(me);
            Assert.True(Driver.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Forest", 300));
        }

        [Fact]
        public void J33_EnemyLogNote_SavesANewEnemyWithInfo_AndTheLogShowsTheSeen()
        {
            TestWorld.Language("interact_enemylogupdated");
            var go = InteractableWorld.Net("Note");
            var note = go.AddComponent<EnemyLogNote>().Set("targetEnemy", Enemies.Dexter);
            Mirror.NetworkServer.Spawn(go);
            note.Activate();
            Assert.Equal("interact_enemylogupdated", ItemWorld.InfoText);
            // Clearing the in-memory list and reloading shows that the note saved the enemy to
            // disk, not just in memory.
            SaveSocket.CurrentSave.enemiesSeen.Clear();
            SaveSocket.Load();
            Assert.Equal(new[] { Enemies.Dexter }, SaveSocket.CurrentSave.enemiesSeen);

            var logGo = InteractableWorld.Net("Log");
            logGo.SetActive(false);
            // One page per enum name, each named after its enemy. Indexing by (int)Enemies.Dexter
            // assumes the enum values run from zero without gaps in GetNames order.
            var pages = System.Array.ConvertAll(System.Enum.GetNames(typeof(Enemies)), logGo.Child);
            logGo.AddComponent<EnemyLog>().Set("enemyLogs", pages);
            logGo.SetActive(true);
            Mirror.NetworkServer.Spawn(logGo);
            // Only the seen enemy's page is active.
            Assert.Equal(new[] { pages[(int)Enemies.Dexter] }, System.Array.FindAll(pages, p => p.activeSelf));
        }

        [Fact]
        public void J33_Christmas_ForcedOnDecoratesAndDressesThePlushie_ForcedOffRemovesTheManager_CollectibleCounts()
        {
            var decoration = new GameObject("Lights");
            decoration.SetActive(false);
            // Builds a ChristmasManager whose MassActivation shows the decoration, with the given
            // force flag set by its field name before activation.
            GameObject Manager(string force)
            {
                var go = new GameObject("Christmas");
                go.SetActive(false);
                var shows = go.AddComponent<MassActivation>().Set("objects", new[] { decoration }).Set("inverseObjects", new GameObject[0]);
                go.AddComponent<ChristmasManager>().Set("activateWhenChristmasTime", shows).Set(force, true);
                go.SetActive(true);
                return go;
            }
            Manager("forceBeInChristmas");
            // Forced Christmas shows the decoration at once.
            Assert.True(decoration.activeSelf);
            GameObject Gifts() => new GameObject("Gifts").AddComponent<ChristmasGiftManager>().gameObject;
            GameObject gifts = Gifts();
            var plushie = new GameObject("Plushie");
            plushie.SetActive(false);
            GameObject normal = plushie.Child("Normal"), festive = plushie.Child("Festive");
            normal.AddComponent<MeshRenderer>();
            festive.AddComponent<MeshRenderer>();
            var collectible = plushie.AddComponent<Collectible>().Set("plushieNormal", normal).Set("plushieChristmas", festive);
            plushie.SetActive(true);
            // During Christmas the plushie shows its festive model and hides the normal one.
            Assert.Equal((false, true), (normal.activeSelf, festive.activeSelf));
            collectible.Activate();
            // Activating the collectible adds one to the server's collectible count.
            Assert.Equal(1, WorldServer.Instance.Collectibles);

            // Forcing Christmas off hides the decoration, and after one frame that manager has
            // destroyed its own object, so it compares equal to null.
            GameObject off = Manager("forceNotBeInChristmas");
            Driver.Step();
            Assert.False(ChristmasManager.IsChristmasTime);
            Assert.False(decoration.activeSelf);
            Assert.True(off == null);
            GameObject giftsOff = Gifts();
            Driver.Step();
            Assert.True(gifts != null);
            // The gift manager made before is kept. One created while Christmas is off is
            // destroyed after a frame.
            Assert.True(giftsOff == null);
        }

        [Theory]
        [InlineData(2, true)]
        [InlineData(5, false)]
        public void J33_Christmas_StartedOnTheFirstOfDecemberOfTheYearBeforeInJanuary(int januaryDay, bool christmas)
        {
            // Looks up the private static IsChristmas(DateTime) overload by reflection and calls
            // it with a January day. Each InlineData row pairs that day with the expected answer.
            var isChristmas = typeof(ChristmasManager).GetMethod("IsChristmas", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, new[] { typeof(System.DateTime) });
            Assert.Equal(christmas, isChristmas.Invoke(null, new object[] { new System.DateTime(2027, 1, januaryDay) }));
        }

        [Fact]
        public void J33_ChristmasGift_FirstNeverExplodes_LateRollGivesMoney_ThenExplosion_GiftGoes()
        {
            // Resets the static count of opened gifts so the next gift is treated as the first.
            ChristmasGift.giftsOpened = 0;
            ExplosionMessage? blast = null;
            // A client-side handler captures any explosion message the server sends.
            Mirror.NetworkClient.RegisterHandler<ExplosionMessage>(m => blast = m);
            ChristmasGift Gift()
            {
                var go = InteractableWorld.Net("Gift");
                // The gift opens after a 0.1 s hold.
                go.AddComponent<InteractHoldOnce>().Set("holdFor", 0.1f);
                var gift = go.AddComponent<ChristmasGift>();
                Mirror.NetworkServer.Spawn(go);
                return gift;
            }
            ChristmasGift first = Gift();
            var hold = first.GetComponent<InteractHoldOnce>();
            hold.OnStartedLooking(me);
            // Starting to look and holding interact begins the hold on the first gift.
            hold.LookUpdate(new PlayerInput { interact = true }, true, false, default);
            // Pins the random source before the hold completes, so the gift's roll is fixed.
            J37_BasketballTests.WithRandom(false, 0.851f);
            Driver.RunFor(0.2f);
            // After 0.2 s, past the 0.1 s hold, the first gift has paid out between 10 and 49
            // money and been destroyed.
            Assert.InRange(WorldServer.Instance.Money, 10, 49);
            Assert.True(first == null);

            J37_BasketballTests.WithRandom(true, 0.15f);
            // A second gift, with a different pinned roll, is opened by calling its private
            // activation handler directly. One frame lets the explosion message arrive.
            Gift().Call("ChristmasGift_OnActivate");
            Driver.Step();
            Assert.Equal(ExplosionType.Generic, blast?.explosionType);
        }

        [Fact]
        public void J33_SteamAchievements_FirstSpawn_ChaosCompletion_AndTheThirdHoop()
        {
            Steamworks.SteamStandIn.SetRunning(1, "Ayla");
            Steamworks.SteamAPI.Init();
            // With the Steam API initialised, the achievement utilities are loaded before the
            // achievements are triggered.
            SteamAchievementUtils.OnLoaded();
            // Full chaos at the moment of finishing is the condition for the chaos completion
            // achievement.
            WorldServer.ChaosValueNormalized = 1;
            finisher.Activate();
            new GameObject("Court").AddComponent<Basketball>().basketOnePointClip = TestWorld.Clip("swish", 0.1f);
            var hoop = new GameObject("Hoop").AddComponent<BasketballHoop>();
            hoop.Set("hoopPoint", hoop.transform);
            var ball = new GameObject("Ball") { tag = "BasketballBall" }.AddComponent<SphereCollider>();
            // A ball tagged "BasketballBall" entering the hoop's trigger counts as a score.
            Driver.Send(hoop.gameObject, "OnTriggerEnter", ball);
            // All three achievements must be reported as achieved. The name is passed so a failure
            // shows which one is missing.
            foreach (string name in new[] { AchievementName.ACH_WELCOME_LONDERVERSE, AchievementName.ACH_COMPLETE_CHAOS, AchievementName.ACH_THETHIRDHOOP })
            {
                Steamworks.SteamUserStats.GetAchievement(name, out bool achieved);
                Assert.True(achieved, name);
            }
        }
    }
}
