/*
 * Tests for the Yozgat map's set pieces: radio towers, the last door's Mudur cinematic, the emote
 * ritual house and the concert. Each test builds its objects inactive, wires private fields
 * through TestWorld, activates them and then drives frames to check what happens and when.
 * RitualOnMap loads a map scene with a configured ritual house. Grounded steps frames while
 * pinning the player to the ground, so the emotes that the ritual reads are not interrupted.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J61_YozgatSetPiecesTests
    {
        public J61_YozgatSetPiecesTests() => TestWorld.Fresh();

        /// <summary>
        /// Makes n bare GameObjects named screen0, screen1 and so on, used as the towers' on and
        /// off indicator lists.
        /// </summary>
        static GameObject[] Objects(int n)
        {
            var all = new GameObject[n];
            for (int i = 0; i < n; i++)
            {
                all[i] = new GameObject("screen" + i);
            }
            return all;
        }

        [Fact]
        public void J61_TowersCountUniqueActivations()
        {
            var map = MapScene.Networked<YozgatThink>("Map", -1);
            var manager = MapScene.Networked<YozgatRadioTowerManager>("Towers", -1);
            TestWorld.Set(map, "radioTowerManager", manager);
            var towers = new YozgatRadioTower[2];
            for (int i = 0; i < 2; i++)
            {
                var go = new GameObject("tower" + i);
                go.SetActive(false);
                // Each tower is filled while inactive and given two completion animators before it
                // wakes.
                towers[i] = TestWorld.Fill(go.AddComponent<YozgatRadioTower>(), 1);
                TestWorld.Set(towers[i], "computerCompleteStateAnimators", new[] { new GameObject().AddComponent<Animator>(), new GameObject().AddComponent<Animator>() });
                go.SetActive(true);
            }
            var offs = Objects(2);
            var ons = Objects(2);
            TestWorld.Set(manager, "towers", towers);
            TestWorld.Set(manager, "computerCompleteStateOffs", offs);
            TestWorld.Set(manager, "computerCompleteStateOns", ons);
            TestWorld.Set(manager, "activatedTowerColor", Color.green);
            int activations = 0;
            // Counts how many times the first tower raises OnActivate.
            towers[0].OnActivate += () => activations++;
            TestWorld.Host();

            towers[0].Activate();
            // A second Activate on the same tower adds nothing: the manager counts 1 and the event
            // fires once.
            towers[0].Activate();
            Assert.Equal(1, manager.TowersActivated);
            Assert.Equal(1, activations);
            Assert.Equal(Color.green, towers[0].targetLight.color);
            // Only index 0 of the on and off screens swaps; index 1 stays off until tower 1 is
            // activated.
            Assert.True(ons[0].activeSelf && !offs[0].activeSelf);
            Assert.True(offs[1].activeSelf && !ons[1].activeSelf);

            towers[1].Activate();
            Assert.Equal(2, manager.TowersActivated);
            Assert.True(ons[1].activeSelf);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J61_LastDoorPlaysMudurCinematicThenJumpscareUnlessNetDrops(bool netDropped)
        {
            YozgatScene.Map();
            MapScene.Plain<AmbienceManager>("Ambience");
            var manager = MapScene.Networked<YozgatRadioTowerManager>("Towers", -1);
            // The manager is attached to the map instance that YozgatScene.Map just created.
            TestWorld.Set(YozgatThink.YT, "radioTowerManager", manager);
            var towers = new YozgatRadioTower[3];
            for (int i = 0; i < 3; i++)
            {
                towers[i] = MapScene.Plain<YozgatRadioTower>("tower" + i);
                // Every tower's Mudur cinematic lasts 12.6 s and has a 10-unit path.
                towers[i].mudurCinematic.duration = 12.6;
                towers[i].GetComponentInChildren<UnityEngine.Splines.SplineContainer>(true).Spline = new UnityEngine.Splines.Spline(new[]
                {
                    new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(0, 0, 0)), new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(0, 0, 10))
                });
            }
            TestWorld.Set(manager, "towers", towers);
            var game = TestWorld.Host();
            game.Local.data.noclip = true;

            towers[0].OnDoorOpened();
            towers[1].OnDoorOpened();
            // Mudur is only encountered once the third door opens.
            Assert.False(manager.EncounteredMudur);
            towers[2].OnDoorOpened();
            Assert.True(manager.EncounteredMudur);
            Assert.True(YozgatThink.MudurManager.DisableMudur);
            Driver.RunFor(1f);
            // Only the tower whose door opened last plays its cinematic.
            Assert.True(towers[2].mudurCinematic.time > 0 && towers[1].mudurCinematic.time == 0);
            // Pulling the lever during the cinematic stops the jumpscare that would follow it.
            if (netDropped)
            {
                towers[2].OnLeverActivated();
            }
            // The jumpscare falls between 12.5 s and 12.7 s after the third door, around the
            // cinematic's 12.6 s length.
            Driver.RunFor(11.5f);
            Assert.False(game.Local.InCutscene);
            Driver.RunFor(0.2f);
            Assert.Equal(!netDropped, game.Local.InCutscene);
            if (!netDropped)
            {
                // Pulled past the net time, the lever's spark goes straight to the wire's end and stops.
                towers[2].OnLeverActivated();
                Driver.RunFor(0.1f);
                Assert.False(((ParticleSystem)TestWorld.Get(towers[2], "sparkFollower")).isPlaying);
            }
        }

        /// The ritual house on a map (emote 1 required) with a 4-unit point at each position; the host is on
        /// the map once the respawn's no-damage time has run out.
        static YozgatRitualHouse RitualOnMap(HostedGame game, params Vector3[] at)
        {
            game.Local.data.noclip = true;
            YozgatRitualHouse ritual = null;
            // The builder runs when ChangeMap loads Map; the closure captures the created ritual
            // so the helper can return it.
            Driver.RegisterScene("Map", () =>
            {
                var go = new GameObject("Ritual");
                go.SetActive(false);
                go.AddComponent<Mirror.NetworkIdentity>();
                ritual = TestWorld.Fill(go.AddComponent<YozgatRitualHouse>(), 1);
                var points = new YozgatRitualPoint[at.Length];
                var pointAts = new Transform[at.Length];
                for (int i = 0; i < at.Length; i++)
                {
                    points[i] = MapScene.Plain<YozgatRitualPoint>("Point" + i);
                    points[i].transform.position = at[i];
                    points[i].Collider.size = new Vector3(4, 4, 4);
                    // Each point gets its own pointAt child under the ritual object.
                    pointAts[i] = TestWorld.Child(go, "pointAt").transform;
                }
                TestWorld.Set(ritual, "ritualPoints", points);
                TestWorld.Set(ritual, "requiredEmoteIndex", 1);
                TestWorld.Set(ritual, "ritualStartTime", 2f);
                TestWorld.Set(ritual, "pointAts", pointAts);
                go.SetActive(true);
            });
            MultiplayerNetworkManager.ChangeMap("Map");
            // Five seconds run out the respawn's no-damage time mentioned above.
            Driver.RunFor(5f);
            // Noclip is switched off again, so the emote tests run with normal player movement.
            game.Local.data.noclip = false;
            return ritual;
        }

        /// <summary>
        /// A wrong emote after 1 s of emoting leaves health at 100; after 3 s it drops health to 0.
        /// </summary>
        [Theory]
        [InlineData(1f, 100)]
        [InlineData(3f, 0)]
        public void J61_WrongEmoteCancelsRitualHurtingChosenPastNoReturn(float emoting, int health)
        {
            var game = TestWorld.Host();
            YozgatRitualHouse ritual = RitualOnMap(game, Vector3.zero);
            PlayerController p = game.Local;

            Driver.Hold("Emote", true);
            // Emote with Alpha2 is the emote the ritual requires, so the ritual is in progress
            // after the hold.
            Driver.Hold("Alpha2", true);
            Grounded(p, emoting);
            Assert.True((bool)TestWorld.Get(ritual, "ritualInProgress"));
            Driver.Hold("Alpha2", false);
            Grounded(p, 0.1f);
            // Alpha3 is a different emote and cancels the ritual.
            Driver.Hold("Alpha3", true);
            Grounded(p, 0.1f);
            Assert.False((bool)TestWorld.Get(ritual, "ritualInProgress"));
            Assert.Equal(health, p.Health);
        }

        /// One player on one of two points: a skinwalker fills the other with the required emote, and the ritual starts.
        [Fact]
        public void J61_SkinwalkerFillsEmptyPointSoRitualStarts()
        {
            var game = TestWorld.Host();
            // The second point is 6 units away, outside the 4-unit box of the first.
            YozgatRitualHouse ritual = RitualOnMap(game, Vector3.zero, new Vector3(6, 0, 0));
            Foes.Pool(Foes.Character<SkinwalkerBrainless>("Brainless"));

            Driver.Hold("Emote", true);
            Driver.Hold("Alpha2", true);
            Grounded(game.Local, 0.2f);
            // Exactly one brainless skinwalker exists once the player has emoted for 0.2 s.
            var sk = Assert.Single(Object.FindObjectsByType<SkinwalkerBrainless>(FindObjectsSortMode.None));
            // Four seconds of grounded frames let the skinwalker reach the empty point and emote
            // there.
            Foes.RunGrounded(sk, 4f);
            Assert.True(sk.Anims.IsEmoting);
            Assert.True((bool)TestWorld.Get(ritual, "ritualInProgress"));
        }

        [Fact]
        public void J61_ConcertPlaysThreePartsWithBalloonsThenGivesTheHeart()
        {
            MapScene.Pool().droppedItemPrefab.gameObject.AddComponent<FakeParent>();
            var objectives = YozgatScene.Objectives("yozgat_concert");
            var zone = new GameObject("Zone").AddComponent<BoxCollider>();
            var safe = zone.gameObject.AddComponent<SafeTrigger>();
            var go = new GameObject("Concert");
            go.SetActive(false);
            go.AddComponent<Mirror.NetworkIdentity>();
            var concert = go.AddComponent<YozgatConcert>();
            TestWorld.Set(concert, "concertZone", zone);
            TestWorld.Fill(concert, 1);
            var frames = new[] { new Texture2D(1, 1) };
            TestWorld.Set(concert, "inConcertAnimation", frames);
            TestWorld.Set(concert, "midConcertAnimation", frames);
            TestWorld.Set(concert, "concertEndParticles", TestWorld.Parts<ParticleSystem>(go, 1));
            // The concert timings: 0.5 s start delay, 0.5 s music delay, a 6 s first part, a 2 s
            // loop in the second part, a 3 s third part, and an enemy time of 1000 s that is never
            // reached.
            foreach (var (field, value) in new[] { ("concertStartDelay", 0.5f), ("concertStartMusicDelay", 0.5f), ("concertPart1Duration", 6f), ("concertPart2LoopDuration", 2f), ("concertPart3Duration", 3f), ("concertEnemyTime", 1000f) })
            {
                TestWorld.Set(concert, field, value);
            }
            go.SetActive(true);
            var robotGo = new GameObject("Telerick");
            robotGo.SetActive(false);
            var robot = TestWorld.Fill(robotGo.AddComponent<YozgatTelerick>(), 1);
            robot.GetComponentInChildren<UnityEngine.Splines.SplineContainer>(true).Spline = new UnityEngine.Splines.Spline(new[]
            {
                new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(0, 0, 0)), new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(0, 0, 10))
            });
            TestWorld.Set(robot, "splineEnds", new[] { 1f });
            TestWorld.Set(robot, "idleAnimation", frames);
            TestWorld.Set(robot, "dialogs", new[]
            {
                new YozgatTelerick.TelerickDialogEvent
                {
                    // Three dialog plays named after the concert's start, midway and end events,
                    // all with no lines.
                    playEvents = System.Array.ConvertAll(new[] { "concertstart", "concertmidway", "concertend" }, n => new YozgatTelerick.TelerickDialogPlay { customName = n, dialogs = new YozgatTelerick.Dialogue[0] })
                },
                new YozgatTelerick.TelerickDialogEvent(), new YozgatTelerick.TelerickDialogEvent(), new YozgatTelerick.TelerickDialogEvent()
            });
            robotGo.SetActive(true);
            YozgatScene.Map(m =>
            {
                TestWorld.Set(m, "concertManager", concert);
                TestWorld.Set(m, "telerick", robot);
            });
            var balloons = TestWorld.Child(go, "balloons");
            // Ten balloon spawnpoints at x equal to their sibling index, 5 units up.
            foreach (Transform point in TestWorld.Parts<Transform>(balloons, 10))
            {
                point.position = new Vector3(point.GetSiblingIndex(), 5, 0);
            }
            TestWorld.Set(YozgatThink.ZoomieManager, "balloonZoomiesSpawnpoints", balloons.transform);
            var game = TestWorld.Host();
            game.Local.data.noclip = true;
            var guitar = SpawnManager.SpawnDroppedItem(new Vector3(5, 0, 5), Quaternion.identity, new ItemData((byte)AllItems.Guitar, ItemDataMeta.DefaultProperties));
            var stage = (Transform)TestWorld.Get(concert, "guitarPosition");
            stage.position = new Vector3(1, 2, 3);
            var music = (AudioSource)TestWorld.Get(concert, "musicSource");

            concert.Activate();
            // Activating the concert starts it, adds InConcertZone to the zone's flags and moves
            // the dropped guitar onto the stage point.
            Assert.True(concert.InConcert && safe.SafeFlags.HasFlag(SafeFlags.InConcertZone));
            Assert.Equal(stage.position, guitar.transform.position);
            // After the 0.5 s and 0.5 s delays, part 1 is playing by 1.1 s.
            Driver.RunFor(1.1f);
            Assert.Same(TestWorld.Get(concert, "part1Clip"), music.clip);
            Assert.Equal(InstrumentItem.InstrumentMusic.ConcertPart1, YozgatConcert.TargetConcertMusic);
            // At 7.1 s part 2 has begun and five balloons have spawned.
            Driver.RunFor(6f);
            Assert.Same(TestWorld.Get(concert, "part2Clip"), music.clip);
            Assert.Equal(5, Object.FindObjectsByType<ZoomieBalloon>(FindObjectsSortMode.None).Length);
            // Part 2 keeps looping until ContinueConcert is called.
            Driver.RunFor(4f);
            Assert.Same(TestWorld.Get(concert, "part2Clip"), music.clip);

            concert.ContinueConcert();
            // Continuing switches to part 3 within 2 s and kills every balloon.
            Driver.RunFor(2f);
            Assert.Same(TestWorld.Get(concert, "part3Clip"), music.clip);
            Assert.All(Object.FindObjectsByType<ZoomieBalloon>(FindObjectsSortMode.None), b => Assert.True(b.IsDead));
            Driver.RunFor(3f);
            // When the 3 s part 3 ends, the objective completes and the target music is cleared,
            // but the zone stays safe.
            Assert.True(objectives[0].completed);
            Assert.Null(YozgatConcert.TargetConcertMusic);
            Assert.True(safe.SafeFlags.HasFlag(SafeFlags.InConcertZone));
            Driver.RunFor(9f);
            // Within 9 s more, the zone loses its concert flag and the heart has dropped.
            Assert.False(safe.SafeFlags.HasFlag(SafeFlags.InConcertZone));
            var heart = Assert.Single(Object.FindObjectsByType<DroppedItem>(FindObjectsSortMode.None), d => d.Data.itemData.itemIndex == (byte)AllItems.MudurHeart);
            // The heart is a plain item: no vending-machine bit (64) in its data.
            Assert.Equal(0, heart.Data.itemData.data);
        }

        /// Runs frames with the player held on the ground (the plain physics has none), so an emote is not cut short.
        static void Grounded(PlayerController p, float seconds)
        {
            // Runs seconds divided by FrameTime steps; if FrameTime were 0.02, 0.1 s would give 5
            // steps.
            for (int i = 0; i < seconds / Driver.FrameTime; i++)
            {
                // Both values are set before every step, so no frame sees the player airborne.
                p.data.isGrounded = true;
                p.data.velocityY = 1e-4f;
                Driver.Step();
            }
        }
    }
}
