/*
 * Drives an Osmis enemy through a fresh hosted world on the game clock. It checks that the enemy
 * sights, chases, grabs, drags and kills the local player, that its sight range depends on power,
 * and that a bottle knocks it down only from behind. The constructor rebuilds the prefab for every
 * test: the head and attack point go under the turning body so they follow its rotation, the
 * prefab is handed to Foes.Pool, and a two-point patrol route is laid out. Each test then calls
 * Spawn, which places the enemy at (0, 0, -5) facing +z with that route.
 */
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J42_OsmisTests
    {
        readonly PlayerController me;
        readonly Transform route;

        public J42_OsmisTests()
        {
            TestWorld.Fresh();
            me = Foes.Host().Local;
            me.LostBackroomsChance = true;
            // The prefab: its body turns with rotationTransform, which carries the head (eyes at 2.5) and the
            // attack point ahead of it; the scene's grab reach is 2.
            GameObject prefab = Driver.Prefab("Osmis");
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<CharacterController>();
            prefab.AddComponent<StandsOnFloor>();
            prefab.AddComponent<BlockedByPlayers>();
            TestWorld.Child(prefab, "Model").AddComponent<OsmisAnimationEvents>();
            var osmis = TestWorld.Fill(prefab.AddComponent<Osmis>(), 0);
            osmis.data = new Osmis.OsmisMoveData();
            var body = (Transform)TestWorld.Get(osmis, "rotationTransform");
            // Re-parents both parts under rotationTransform, so any turn of the body swings them
            // with it. The head sits 2.5 above the body's origin; the attack point sits 1 up and 1
            // ahead.
            foreach (var (part, at) in new[] { ("headTransform", new Vector3(0f, 2.5f, 0f)), ("attackPoint", new Vector3(0f, 1f, 1f)) })
            {
                var t = (Transform)TestWorld.Get(osmis, part);
                t.SetParent(body);
                t.localPosition = at;
            }
            TestWorld.Set(osmis, "grabAttackDistance", 2f);
            TestWorld.Set(osmis, "patrolParentAtStart", null);
            // Sized to one slot per OsmisSound value, so indexing the array by any sound stays in
            // range even though every slot is null.
            TestWorld.Set(osmis, "clips", new AudioClip[System.Enum.GetValues<Osmis.OsmisSound>().Length]);
            Foes.Pool(osmis);
            route = new GameObject("Route").transform;
            // Both route points lie at z = 5, at x = 0 and x = 10, so the first point is 10 m
            // ahead of the spawn at z = -5.
            foreach (var p in new[] { new Vector3(0f, 0f, 5f), new Vector3(10f, 0f, 5f) })
            {
                TestWorld.Child(route.gameObject, "Point").transform.position = p;
            }
        }

        Osmis Spawn() => SpawnManager.SpawnOsmis(new Vector3(0f, 0f, -5f), Quaternion.identity, route);

        [Fact]
        public void J42_SeesPlayerChasesGrabsDragsAndKills()
        {
            // The player stands 15 m straight ahead of the spawn at z = -5, in the direction it
            // faces.
            me.transform.position = new Vector3(0f, 0f, 10f);
            me.Syncer.Sanity = 100f;
            var osmis = Spawn();
            Assert.True(Driver.RunUntil(() => osmis.data.state == Osmis.OsmisState.Chase, 900));
            // Sighting is not instant: the chase starts only after more than 5 s of game time.
            Assert.True(Time.time > 5f);
            // Being seen cost the player 15 sanity (100 to 85), compared with no decimal places.
            Assert.Equal(85f, me.Syncer.Sanity, 0);
            Assert.True(Driver.RunUntil(() => osmis.data.state == Osmis.OsmisState.Dragging, 900));
            Assert.True(me.isBeingDragged.Enabled);
            // The grab position is recorded so the drag distance can be measured up to the kill.
            Vector3 grabbedAt = osmis.transform.position;
            Assert.True(Driver.RunUntil(() => me.IsDead, 1200));
            // The drag covers 27 to 31 m on the ground plane between the grab and the kill; height
            // is ignored.
            Assert.InRange((osmis.transform.position - grabbedAt).WithoutYAxis().magnitude, 27f, 31f);
            // A bottle from behind in the 3 s after the kill knocks it down, and the grab ends.
            osmis.TakeDamageOnServer(new DamageContext { damageType = DamageType.Bottle, position = osmis.transform.position - osmis.Forward * 3f });
            Assert.Equal(Osmis.OsmisRoutine.Fall, osmis.data.routine);
            // 4.1 s runs just past the 4 s knockdown; after it the grabbed target is no longer
            // set.
            Driver.RunFor(4.1f);
            Assert.False((bool)TestWorld.Get(osmis, "grabbedTarget"));
        }

        /// A player 15 m ahead of its patrol is seen with the power on (22 m) but not with it off (7 m).
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void J42_SightDependsOnPower(bool power)
        {
            me.transform.position = new Vector3(0f, 0f, 20f);
            var osmis = Spawn();
            osmis.SetPowerState(power);
            // With power on the chase must start within the wait; with power off the wait must run
            // out, so RunUntil's result equals the power flag.
            Assert.Equal(power, Driver.RunUntil(() => osmis.data.state == Osmis.OsmisState.Chase, 900));
        }

        /// Bottles from behind knock it down for 4 s (not in the first 5 s), from the front it only turns.
        [Theory]
        [InlineData(-3f, Osmis.OsmisRoutine.Fall)]
        [InlineData(3f, Osmis.OsmisRoutine.Turn)]
        public void J42_BottleFromBehindKnocksItDown(float z, Osmis.OsmisRoutine routine)
        {
            // The player is placed far off and behind the spawn (z = -30 against a +z facing), so
            // no chase interferes with the bottle checks.
            me.transform.position = new Vector3(30f, 0f, -30f);
            var osmis = Spawn();
            // The sign of z picks the side: -3 puts the bottle 3 m behind, +3 puts it 3 m ahead.
            var bottle = new DamageContext { damageType = DamageType.Bottle, position = osmis.transform.position + osmis.Forward * z };
            osmis.TakeDamageOnServer(bottle);
            // A hit in the first 5 s after spawning never makes it fall, whichever side it comes
            // from.
            Assert.NotEqual(Osmis.OsmisRoutine.Fall, osmis.data.routine);
            Driver.RunFor(5f);
            // The position is recomputed because the enemy has moved and turned during the 5 s.
            bottle.position = osmis.transform.position + osmis.Forward * z;
            Assert.True(osmis.TakeDamageOnServer(bottle));
            Assert.Equal(routine, osmis.data.routine);
            // Past the 4 s knockdown it has left Fall in both cases.
            Driver.RunFor(4.1f);
            Assert.NotEqual(Osmis.OsmisRoutine.Fall, osmis.data.routine);
        }
    }
}
