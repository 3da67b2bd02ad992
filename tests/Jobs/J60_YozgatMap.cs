/*
 * Tests for the Yozgat map's timed behaviour, each run against a fresh test world and driven frame
 * by frame through Driver.RunFor and Driver.RunUntil. The cases cover several areas. Mi spawning
 * depends on the player's safe flags. A chase reports a player left behind. The ambience stinger
 * plays only in some places. Each door stage switches different threats on or off. The Mudur chase
 * ends in a jumpscare unless the pause is ended. Winning runs the ending on its configured delays.
 * Most checks compare state just before and just after a timed threshold, so the assertions pin
 * down when each event happens.
 */
using UnityEngine;
using UnityEngine.Splines;
using Unity.Mathematics;
using Xunit;

namespace Tests
{
    public class J60_YozgatMapTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so TestWorld.Fresh runs before each case.
        /// </summary>
        public J60_YozgatMapTests() => TestWorld.Fresh();

        /// <summary>
        /// With no safe trigger, or only NoInstrumental, no Mi appears; InHouse or InCabin each
        /// give exactly one.
        /// </summary>
        [Theory]
        [InlineData(SafeFlags.None, false)]
        [InlineData(SafeFlags.NoInstrumental, false)]
        [InlineData(SafeFlags.InHouse, true)]
        [InlineData(SafeFlags.InCabin, true)]
        public void J60_MiSpawnsAtVentFarFromTargets(SafeFlags flags, bool spawned)
        {
            // One vent, 10 units ahead of the origin on z.
            TestWorld.Vents(new Vector3(0, 0, 10));
            MapScene.Pool();
            var map = MapScene.Networked<YozgatThink>("Map", -1);
            var game = TestWorld.Host();
            game.Local.data.noclip = true; // no ground to stand on in the plain physics
            // The None case sends no trigger at all, so the player never enters a safe zone.
            if (flags != SafeFlags.None)
            {
                var trigger = new GameObject("Safe").AddComponent<SafeTrigger>();
                trigger.SafeFlags = flags;
                // Calls the trigger's OnTriggerEnter message directly with the player's
                // CharacterController, as if the player had walked in.
                Driver.Send(trigger.gameObject, "OnTriggerEnter", game.Local.GetComponent<CharacterController>());
            }
            map.miSpawnCooldown = 3f;
            // The cooldown starts at 3 and must read 72 within the 400 limit given to RunUntil;
            // the count below is taken once that has happened.
            Assert.True(Driver.RunUntil(() => map.miSpawnCooldown == 72f, 400));
            Assert.Equal(spawned ? 1 : 0, Object.FindObjectsByType<Mi>(FindObjectsSortMode.None).Length);
        }

        [Fact]
        public void J60_ChaseReportsChaseeLeftBehind()
        {
            var chase = MapScene.Networked<Chase>("Chase");
            var game = TestWorld.Host();
            // A straight path 100 units long along z, starting at the origin.
            var spline = new Spline(new[] { new BezierKnot(new float3(0, 0, 0)), new BezierKnot(new float3(0, 0, 100)) });
            var chaser = new GameObject("Mudur").transform;
            // The chaser starts 5 units behind the path's start.
            chaser.position = new Vector3(0, 0, -5);
            int leftBehind = 0;
            chase.OnChaseeLeftBehind.AddListener(_ => leftBehind++);
            game.Local.transform.position = new Vector3(0, 0, 20);
            // The player starts 20 units along the path at triple speed; the check below shows the
            // multiplier back at 1 while chasing.
            game.Local.MoveSpeedMultiplier = 3f;

            chase.StartChase(new GameObject("Path").transform, spline, PlayerController.AllPlayers, chaser);
            Assert.True(game.Local.InChase);
            // After 2.2 s the player is still ahead of the chaser, so no left-behind report has
            // been made.
            Driver.RunFor(2.2f);
            Assert.Equal(0, leftBehind);
            Assert.Equal(1f, game.Local.MoveSpeedMultiplier);
            // Moving the chaser to z = 40 puts it 20 units past the player, who then counts as
            // left behind within 0.75 s.
            chaser.position = new Vector3(0, 0, 40);
            Driver.RunFor(0.75f);
            Assert.Equal(1, leftBehind);

            // Ending the chase clears both the chase's flag and the player's flag.
            chase.EndChase();
            Assert.False(chase.InChase);
            Assert.False(game.Local.InChase);
        }

        /// <summary>
        /// InHouse alone plays the stinger only when the player is not chasing; InHouse together
        /// with InCabin never plays it.
        /// </summary>
        [Theory]
        [InlineData(SafeFlags.InHouse, false, true)]
        [InlineData(SafeFlags.InHouse, true, false)]
        [InlineData(SafeFlags.InHouse | SafeFlags.InCabin, false, false)]
        public void J60_StingerPlaysBySafeFlagsUnlessChasing(SafeFlags flags, bool chasing, bool plays)
        {
            var game = TestWorld.Host();
            game.Local.data.noclip = true;
            var trigger = new GameObject("Safe").AddComponent<SafeTrigger>();
            trigger.SafeFlags = flags;
            Driver.Send(trigger.gameObject, "OnTriggerEnter", game.Local.GetComponent<CharacterController>());
            game.Local.InChase = chasing;
            var go = new GameObject("Ambience");
            // The object stays inactive while its fields are set, so the component's Awake and
            // OnEnable see the test values once it is activated.
            go.SetActive(false);
            var ambience = go.AddComponent<YozgatAmbience>();
            TestWorld.Set(ambience, "thinkTimeMax", 30f);
            // One mono clip, 5 seconds long at 44100 Hz.
            TestWorld.Set(ambience, "friendlyZoneClips", new AudioClipMultiple { clips = new[] { AudioClip.Create("house", 44100 * 5, 1, 44100, false) } });
            go.SetActive(true);
            var ui = (AudioSource)TestWorld.Get(InitUI.Instance, "uiSource");

            // With thinkTimeMax at 30, nothing plays at 29.5 s, and the outcome is settled by 30.5
            // s.
            Driver.RunFor(29.5f);
            Assert.False(ui.isPlaying);
            Driver.RunFor(1f);
            Assert.Equal(plays, ui.isPlaying);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void J60_DoorStagesWakeGiantMudurAndZoomies(int doors)
        {
            var map = YozgatScene.Map();
            // Zoomies are disabled first, so stage 2 switching them back on is observable.
            YozgatThink.ZoomieManager.DisableZoomies = true;
            map.miSpawnCooldown = 40f;

            map.OnAirlockLocked();
            // Locking the airlock pushes the Mi cooldown to 500000, which then ends at 160 after
            // three doors and at 40 otherwise.
            Assert.Equal(500000f, map.miSpawnCooldown);
            map.OnDoorsOpenedChanged(doors);
            // One door gives the giant a single-point patrol route and keeps Mudur enabled; two
            // doors enable zoomies.
            Assert.Equal(doors == 1, TestWorld.Get(YozgatThink.Giant, "currentPatrolRoute") is Vector3[] { Length: 1 });
            Assert.Equal(doors != 1, YozgatThink.MudurManager.DisableMudur);
            Assert.Equal(doors != 2, YozgatThink.ZoomieManager.DisableZoomies);
            Assert.Equal(doors == 3 ? 160f : 40f, map.miSpawnCooldown);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J60_MudurChaseEndsThenJumpscaresUnlessThePauseEnds(bool pauseEnded)
        {
            var objectives = YozgatScene.Objectives("yozgat_bighouse", "yozgat_mudur_run", "yozgat_fence");
            var path = new GameObject("ChasePath").AddComponent<SplineContainer>();
            // The chase path is 15 units along z.
            path.Spline = new Spline(new[] { new BezierKnot(new float3(0, 0, 0)), new BezierKnot(new float3(0, 0, 15)) });
            var carGo = new GameObject("Chaser");
            carGo.SetActive(false);
            carGo.AddComponent<Mirror.NetworkIdentity>();
            var chaser = TestWorld.Defaults(carGo.AddComponent<NaberMudurChaser>());
            chaser.enabled = false;
            TestWorld.Set(chaser, "splineContainer", path);
            TestWorld.Set(chaser, "car", TestWorld.Child(carGo, "car").transform);
            // Two tire transforms for the chaser.
            TestWorld.Set(chaser, "allTires", TestWorld.Parts<Transform>(carGo, 2));
            carGo.SetActive(true);
            var chase = MapScene.Networked<Chase>("Chase");
            var jumpscare = YozgatScene.Jumpscare();
            var map = YozgatScene.Map(m =>
            {
                TestWorld.Set(m, "mudurChaseSpline", path);
                TestWorld.Set(m, "mudurChaseChase", chase);
                TestWorld.Set(m, "mudurChaseMudur", chaser);
                TestWorld.Set(m, "mudurJumpscare", jumpscare);
                TestWorld.Set(m, "chaseVolume", new GameObject("ChaseVolume").AddComponent<UnityEngine.Rendering.Volume>());
                TestWorld.Set(m, "normalVolume", new GameObject("Volume").AddComponent<UnityEngine.Rendering.Volume>());
            });
            var game = TestWorld.Host();
            game.Local.data.noclip = true;
            game.Local.transform.position = new Vector3(0, 0, 20);

            map.BeginMudurChase();
            // Beginning the chase puts the player in it and activates the second objective,
            // yozgat_mudur_run.
            Assert.True(game.Local.InChase && objectives[1].activated);
            Driver.RunFor(2.2f);
            Assert.False(chase.InChase || game.Local.InChase);
            Assert.True(objectives[1].completed && objectives[2].activated);
            // By 2.2 s the chase has ended, the car sits at the path's end at z = 15, and the
            // fence objective is active.
            Assert.Equal(15f, chaser.Car.position.z, 2);
            if (pauseEnded)
            {
                map.EndMudurChasePause();
            }
            // The jumpscare falls between 21.7 s (2.2 + 19.5) and 22.7 s after the chase began,
            // and only if the pause was not ended.
            Driver.RunFor(19.5f);
            Assert.False(game.Local.InCutscene);
            Driver.RunFor(1f);
            Assert.Equal(!pauseEnded, game.Local.InCutscene);
        }

        [Fact]
        public void J60_WinEndsTheMapAndRunsTheEndingOnItsDelays()
        {
            var objectives = YozgatScene.Objectives("yozgat_end", "yozgat_unseen");
            var cinematic = MapScene.Networked<CinematicHandler>("EndCinematic");
            ((UnityEngine.Playables.PlayableDirector)TestWorld.Get(cinematic, "director")).duration = 30;
            var elevator = new GameObject("Elevator").AddComponent<UnityEngine.Playables.PlayableDirector>();
            elevator.duration = 30;
            var door = MapScene.Networked<PuzzleDoor>("Door");
            var map = YozgatScene.Map(m =>
            {
                TestWorld.Set(m, "slidingDoorAtEnd", door);
                TestWorld.Set(m, "elevatorBeforeCinematicTimeline", elevator);
                TestWorld.Set(m, "endElevatorTimelineDelay", 2f);
                TestWorld.Set(m, "endCinematic", cinematic);
            });
            var game = TestWorld.Host();

            // Winning ends the map at once. It completes yozgat_end but not yozgat_unseen,
            // disables zoomies, turns off the directional light and opens the end door.
            map.WinRpc();
            Assert.True(MultiplayerNetworkManager.MapIsEnding);
            Assert.True(objectives[0].completed && !objectives[1].completed);
            Assert.True(YozgatThink.ZoomieManager.DisableZoomies);
            Assert.False(((GameObject)TestWorld.Get(map, "directionalLight")).activeSelf);
            Assert.True((bool)TestWorld.Get(door, "isOpen"));
            // With the 2 s delay, the elevator timeline is running by 2.2 s, but no cinematic has
            // started yet.
            Driver.RunFor(2.2f);
            Assert.True(elevator.time > 0);
            Assert.Null(CinematicHandler.ActiveCinematic);
            // By 5.2 s the end cinematic is the active one and the player is in a cutscene.
            Driver.RunFor(3f);
            Assert.Same(cinematic, CinematicHandler.ActiveCinematic);
            Assert.True(game.Local.InCutscene);
        }
    }
}
