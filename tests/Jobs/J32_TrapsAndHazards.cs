/*
 * Tests for traps and hazards. A hit trigger damages whoever enters. A flip trap waits while its
 * character is in a safe zone, tips away from them, then resets. Tripped lasers are hidden and
 * later shown again on a timer. A mine field scales its mine count with chaos, explodes on
 * step-off, projectiles and nearby explosions, and is disarmed by dropped items; a client can also
 * rebuild it from a sent list. An alarm robot tracks the loudest near sound, pulses while active
 * and rearms afterwards. Each test starts from TestWorld.Fresh and builds its objects inactive so
 * their fields are set before Unity starts them.
 */
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class J32_TrapsAndHazardsTests
    {
        public J32_TrapsAndHazardsTests() => TestWorld.Fresh();

        [Fact]
        public void J32_HitTrigger_Deals22WithForce_ToTheCharacterEntering()
        {
            SaveSocket.Load();
            PlayerController me = TestWorld.Host().Local;
            TestWorld.OnMap();
            var box = new GameObject("Teeth");
            box.SetActive(false);
            box.AddComponent<BoxCollider>().isTrigger = true;
            var hit = box.AddComponent<HitTrigger>();
            var hurt = new System.Collections.Generic.List<IDamagable>();
            var given = new UnityEvent<IDamagable>();
            given.AddListener(hurt.Add);
            hit.Set("OnGivenDamage", given);
            box.SetActive(true);

            Driver.Send(box, "OnTriggerEnter", me.GetComponent<CharacterController>());
            Assert.Equal(new IDamagable[] { me }, hurt);
            // Health drops from 100 to 78, the 22 damage named in the test.
            Assert.Equal(78, me.Health);
        }

        [Fact]
        public void J32_FlipTrap_WaitsWhileSafe_ThenFlipsAwayFromTheCharacter_AndResetsAfter2s()
        {
            PlayerController me = TestWorld.Host().Local;
            TestWorld.OnMap();
            me.data.noclip = true; // (no ground under the player)
            var go = new GameObject("Flip");
            go.SetActive(false);
            // Vector3.back places the trap one unit behind the player on z, so the player stands
            // ahead along the trap's forward axis.
            go.transform.position = me.Position + Vector3.back;
            var zone = go.Child<TelvivanCharacterTrigger>("Zone");
            zone.OnEntered = new UnityEvent<ITelvivanCharacter>();
            zone.OnExited = new UnityEvent<ITelvivanCharacter>();
            var col = go.AddComponent<BoxCollider>();
            go.AddComponent<FlipTrap>().Set("trigger", zone).Set("col", col);
            go.SetActive(true);
            var safe = new GameObject("Safe").AddComponent<SafeTrigger>();
            var body = me.GetComponent<CharacterController>();

            // Inside the safe trigger the trap must not fire, so the collider is still enabled
            // after 0.5 s.
            Driver.Send(safe.gameObject, "OnTriggerEnter", body);
            Driver.Send(zone.gameObject, "OnTriggerEnter", body);
            Driver.RunFor(0.5f);
            Assert.True(col.enabled);
            // Leaving the safe zone while still in the trap zone lets the trap flip within a
            // second, disabling its collider.
            Driver.Send(safe.gameObject, "OnTriggerExit", body);
            Driver.RunFor(1f);
            Assert.False(col.enabled);
            // Forward is a unit vector, so y below -0.5 means it points more than 30 degrees
            // downward.
            Assert.True(go.transform.forward.y < -0.5f); // (the character stands ahead: it tips forward, away from them)
            Driver.Send(zone.gameObject, "OnTriggerExit", body);
            Driver.RunFor(1.1f);
            Assert.True(col.enabled);
            // After the reset the trap's collider is back and it faces Vector3.forward again, its
            // starting orientation.
            Assert.Equal(Vector3.forward, go.transform.forward);
        }

        [Fact]
        public void J32_LaserTripped_HidesTheLasers22sTheFirstTime_3sAfter()
        {
            TestWorld.Host();
            var go = InteractableWorld.Net("Lasers");
            go.SetActive(false);
            var pairs = go.Child("Pairs");
            for (int i = 0; i < 4; i++)
            {
                pairs.Child("End" + i).Child<Animator>("Anim");
            }
            var line = Driver.Prefab("Line").AddComponent<LineRenderer>();
            var lasers = go.AddComponent<LaserTripwireFamily>().Set("lasersParent", pairs.transform).Set("linePrefab", line);
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
            LineRenderer[] lines = go.GetComponentsInChildren<LineRenderer>(true);
            // The four End children form two pairs, giving two line renderers: the first active,
            // the second hidden.
            Assert.Equal(new[] { true, false }, System.Array.ConvertAll(lines, l => l.gameObject.activeSelf));

            lasers.LaserTripped(1);
            Driver.RunFor(21.9f);
            Assert.False(lines[0].gameObject.activeSelf);
            Driver.RunFor(0.2f);
            Assert.True(lines[1].gameObject.activeSelf);
            lasers.LaserTripped(0);
            Driver.RunFor(3.1f);
            Assert.True(lines[0].gameObject.activeSelf);
        }

        /// A field of four spawn points 20 units apart high above the players; returns its mine positions.
        static (MineField, System.Collections.Generic.List<Vector3>) Mines(int amount, float chaosRequired)
        {
            var go = InteractableWorld.Net("Mines");
            go.SetActive(false);
            var spawns = go.Child("Spawns");
            for (int i = 0; i < 4; i++)
            {
                spawns.Child("Point" + i).transform.position = new Vector3(20 * i, 100, 0);
            }
            var field = go.AddComponent<MineField>().Set("minesSpawnParent", spawns.transform).Set("minesAmount", amount)
                .Set("chaosRequired", chaosRequired).Set("spawnedMinesParent", go.Child("Spawned").transform)
                .Set("minePrefab", Driver.Prefab("Mine")).Set("closestMineTransform", go.Child("Closest").transform);
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
            // The list returned is the object held in allMines, so later changes to the field show
            // up through it.
            return (field, (System.Collections.Generic.List<Vector3>)field.Get("allMines"));
        }

        [Theory]
        [InlineData(1, 0f, 0f, 1)]
        [InlineData(2, 0f, 1f, 4)]
        [InlineData(3, 0.5f, 0.4f, 0)]
        public void J32_MineField_CountScalesWithChaos_CappedBySpawnPoints_NoneBelowRequired(int amount, float required, float chaos, int placed)
        {
            TestWorld.Host();
            // Chaos is set before Mines spawns the field, because the count is checked right after
            // spawning.
            WorldServer.ChaosValueNormalized = chaos;
            var (field, mines) = Mines(amount, required);
            // Worked cases: amount 1 at chaos 0 gives 1 mine. Amount 2 at full chaos gives 4,
            // capped at the four spawn points. Chaos 0.4 is below the required 0.5, so no mines
            // are placed.
            Assert.Equal(placed, mines.Count);
            Assert.Equal(placed, ((Transform)field.Get("spawnedMinesParent")).childCount);
        }

        [Fact]
        public void J32_MineField_StepOffExplodes_ProjectileAndNearbyExplosionSetOff_DroppedItemDisarms()
        {
            TestWorld.Host();
            var (field, mines) = Mines(4, 0f);
            var exploded = (System.Collections.Generic.HashSet<int>)field.Get("explodedMines");
            var crate = new GameObject("Crate");
            crate.AddComponent<Rigidbody>().useGravity = false;
            crate.AddComponent<ExplodabaleRigidbody>();
            // The index is looked up by position rather than assumed to follow spawn-point order.
            int first = mines.IndexOf(new Vector3(0, 100, 0));

            // The crate has gravity off so it stays where it is put; standing on a mine for 0.5 s
            // sets nothing off.
            crate.transform.position = mines[first];
            Driver.RunFor(0.5f);
            Assert.Empty(exploded);
            // Lifting the crate 3 units counts as stepping off, and the mine at x 0 explodes
            // within 0.2 s.
            crate.transform.position += Vector3.up * 3;
            Driver.RunFor(0.2f);
            Assert.Equal(new[] { first }, exploded);
            Driver.RunFor(0.6f);
            Assert.False(((Transform)field.Get("spawnedMinesParent")).GetChild(first).gameObject.activeSelf);

            // A bottle landing at x 21 is one unit from the mine at x 20, which sets that mine
            // off.
            WorldServer.IHitProjectileOnServer(new ProjectileHitData(new Vector3(21, 100, 0), Vector3.up, ProjectileType.BOTTLE));
            Assert.Contains(mines.IndexOf(new Vector3(20, 100, 0)), exploded);

            var item = new GameObject("Item").AddComponent<FakeParent>().gameObject.AddComponent<DroppedItem>();
            item.transform.position = new Vector3(40, 100, 0.5f);
            SpawnManager.OnItemSpawned_C(item, 7);
            // The dropped item lies half a unit from the mine at x 40, so stepping off that mine
            // sets nothing off.
            crate.transform.position = new Vector3(40, 100, 0);
            Driver.RunFor(0.5f);
            crate.transform.position += Vector3.up * 3;
            // This explosion at x 55 is 5 units from the mine at x 60 and 15 from the one at x 40.
            // The total reaches 3 (mines 0, 20 and 60), and the disarmed mine at x 40 stays
            // intact.
            WorldServer.OnExplosionHappenedOnServer(new ExplosionMessage(new Vector3(55, 100, 0), ExplosionType.Generic));
            Driver.RunFor(0.5f);
            Assert.Equal(3, exploded.Count);
            Assert.DoesNotContain(mines.IndexOf(new Vector3(40, 100, 0)), exploded);
        }

        [Fact]
        public void J32_MineField_AClientWithNoMinesTakesTheSentList_AndShowsThem()
        {
            // No server here: the client path of SetActiveMinesRpc builds a mine at each sent position, once.
            var go = new GameObject("Mines");
            go.SetActive(false);
            var field = go.AddComponent<MineField>().Set("spawnedMinesParent", go.Child("Spawned").transform).Set("minePrefab", Driver.Prefab("Mine"));
            go.SetActive(true);
            var sent = new System.Collections.Generic.List<Vector3> { new Vector3(0, 100, 0), new Vector3(20, 100, 0) };

            field.Call("SetActiveMinesRpc", sent);
            // A second list arrives after the client already has mines; allMines must still equal
            // the first list.
            field.Call("SetActiveMinesRpc", new System.Collections.Generic.List<Vector3> { Vector3.zero });
            Assert.Equal(sent, (System.Collections.Generic.List<Vector3>)field.Get("allMines"));
            var shown = (Transform)field.Get("spawnedMinesParent");
            Assert.Equal(2, shown.childCount);
            Assert.Equal(sent[1], shown.GetChild(1).position);
            Assert.True(shown.GetChild(1).gameObject.activeSelf);
        }

        [Fact]
        public void J32_AlarmRobot_MeterFollowsTheLoudestNearSound_VoiceBoosted_AlarmPulses_ThenRearms()
        {
            TestWorld.Host();
            var go = InteractableWorld.Net("Alarm");
            go.SetActive(false);
            GameObject light = go.Child("Light");
            var alarm = go.AddComponent<AlarmRobot>().Set("lightTurnAnim", go.AddComponent<Animator>()).Set("lightObject", light)
                .Set("source", go.AddComponent<AudioSource>()).Set("visualize", go.AddComponent<MeshRenderer>())
                .Set("activeFor", 3f).Set("canBeReseted", true);
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
            int activated = 0, pulses = 0;
            alarm.OnActivate += () => activated++;
            // Sounds at frequency 1.1 are counted as alarm pulses; three are expected over the 3 s
            // activeFor window.
            System.Action<EnemyHearableSoundData> count = d => pulses += d.frequency == 1.1f ? 1 : 0;
            // Helper that makes a player-voice sound at (x, 0, 0) with the given frequency and
            // amplitude.
            static void Sound(float frequency, float amplitude, float x = 1) =>
                WorldServer.IMadeSoundOnServer(new EnemyHearableSoundData(NoiseSource.PLAYERVOICE, new Vector3(x, 0, 0), Vector3.up, frequency, amplitude));

            alarm.ActivateOnServer();
            Sound(0.5f, 1.9f);
            Sound(0.5f, 1.2f);
            Sound(0.5f, 5f, 10);
            // 1.9 is the loudest of the near sounds. The amplitude-5 sound at x 10 is not picked
            // up as the current tolerance.
            Assert.Equal(1.9f, (float)alarm.Get("currentTolerance"));
            Driver.RunFor(1.05f);
            // Over the 1.05 s run, the tolerance falls by 1.0, from 1.9 to 0.9.
            Assert.Equal(0.9f, (float)alarm.Get("currentTolerance"), 4);
            WorldServer.OnSoundHeard += count;
            // The test expects this voice-chat sound at amplitude 1.5 to activate the alarm and
            // turn on its light.
            Sound(WorldServer.FREQ_VOICECHAT, 1.5f);
            Assert.True(alarm.IsActivated);
            Assert.True(light.activeSelf);
            Driver.RunFor(3.1f);
            WorldServer.OnSoundHeard -= count;
            Assert.Equal(3, pulses);
            Assert.False(light.activeSelf);
            // With canBeReseted, the alarm is inactive again after 2.5 more seconds, and a 2.0
            // sound activates it a second time.
            Driver.RunFor(2.5f);
            Assert.False(alarm.IsActivated);
            Sound(0.5f, 2f);
            Assert.Equal(2, activated);
        }
    }
}
