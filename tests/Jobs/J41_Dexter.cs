/*
 * Tests Dexter, a stalking enemy: it stalks to peek points, peeks, reacts to being spotted, comes
 * toward the player, attacks and leaves through a vent. It is also scared off by noise and
 * bottles, and sent away when its target is lost. The constructor builds a Dexter prefab with a
 * network identity and a character controller, pools it, places one distant vent, and makes a
 * peek-point root with Left and Right groups plus a PeekManager. Spawn hands that root to the
 * manager and spawns Dexter 40 units behind the player, who is its target.
 */
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J41_DexterTests
    {
        readonly PlayerController me;
        readonly Transform peekPoints;

        public J41_DexterTests()
        {
            TestWorld.Fresh();
            me = Foes.Host().Local;
            GameObject prefab = Driver.Prefab("Dexter");
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<CharacterController>();
            prefab.AddComponent<StandsOnFloor>();
            var dexter = TestWorld.Fill(prefab.AddComponent<Dexter>(), 0);
            // A fresh move-data object, whose state the tests read.
            dexter.data = new Dexter.DexterMoveData();
            Foes.Pool(dexter);
            TestWorld.Vents(new Vector3(-30f, 0f, -30f));
            // The map's peek points: a left-sided and a right-sided group.
            peekPoints = new GameObject("PeekPoints").transform;
            TestWorld.Child(peekPoints.gameObject, "Left");
            TestWorld.Child(peekPoints.gameObject, "Right");
            new GameObject("PeekManager").AddComponent<PeekManager>();
        }

        /// A right-sided corner 20 units behind the player (who faces +z), its open side toward the player.
        void PeekPointBehind()
        {
            // Child 1 is the Right group.
            var point = TestWorld.Child(peekPoints.GetChild(1).gameObject, "Corner").transform;
            // A yaw of -90 turns the corner's open side toward the player, who stands at the
            // origin facing +z.
            point.SetPositionAndRotation(new Vector3(0f, 0f, -20f), Quaternion.Euler(0f, -90f, 0f));
        }

        Dexter Spawn()
        {
            StaticInstance<PeekManager>.Instance.SetPeekParent(peekPoints);
            return SpawnManager.SpawnDexter(me, new Vector3(0f, 0f, -40f), Quaternion.identity);
        }

        [Fact]
        public void J41_StalksPeeksIsSpottedApproachesAttacksAndVents()
        {
            PeekPointBehind();
            bool? coming = null;
            // ??= keeps only the first state the vision reports.
            DexterVision.OnDexterComingStateChange += state => coming ??= state;
            var dexter = Spawn();
            Dexter.DexterExistanceResult? result = null;
            dexter.ExistanceResult += r => result = r;
            Assert.NotNull(me.GetComponent<DexterVision>());
            Assert.True(Driver.RunUntil(() => dexter.data.state == Dexter.DexterState.Peeking, 600));
            // It peeks from exactly the corner's position.
            Assert.Equal(new Vector3(0f, 0f, -20f), dexter.transform.position);
            // Looking at yaw 180 faces it, so it is spotted.
            me.SetCameraValues(0f, 180f);
            // Spotted, it stalks again; the third peek, unseen, sends it toward the player.
            Assert.True(Driver.RunUntil(() => dexter.data.state == Dexter.DexterState.MovingToAStalkPoint, 600));
            me.SetCameraValues(0f, 0f);
            Assert.True(Driver.RunUntil(() => dexter.data.state == Dexter.DexterState.SlowlyMovingToPlayer, 3000));
            Assert.True(Driver.RunUntil(() => dexter.data.state == Dexter.DexterState.Attacking, 600));
            Assert.True(coming);
            // The attack starts less than 7 units from the player.
            Assert.True((dexter.transform.position - me.transform.position).magnitude < 7f);
            var deathTrigger = (GameObject)TestWorld.Get(dexter, "deathTriggerObject");
            Assert.True(Driver.RunUntil(() => deathTrigger.activeSelf, 200));
            Assert.True(me.Syncer.Paranoia >= 10f);
            Assert.True(Driver.RunUntil(() => dexter == null, 1200));
            // The reported result is the murder outcome, and the object is gone.
            Assert.Equal(Dexter.DexterExistanceResult.Murdererd, result);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J41_ProjectileHitNearbyScaresItUnlessStalking(bool stalking)
        {
            if (stalking)
            {
                PeekPointBehind();
            }
            var dexter = Spawn();
            Driver.RunFor(0.5f);
            // A projectile-hit sound 1 unit from Dexter.
            WorldServer.IMadeSoundOnServer(new EnemyHearableSoundData(NoiseSource.ENVIRONMENT, dexter.transform.position + Vector3.right, Vector3.up, WorldServer.FREQ_PROJECTILEHIT, 1f, null));
            Driver.RunFor(0.3f);
            // Without a peek point it is coming toward the player and gets intimidation 5. With
            // one it is stalking, ignores the noise, and stays at 0.
            Assert.Equal(stalking ? Dexter.DexterState.MovingToAStalkPoint : Dexter.DexterState.SlowlyMovingToPlayer, dexter.data.state);
            Assert.Equal(stalking ? 0f : 5f, dexter.data.intimidation);
            Driver.RunFor(4.5f);
            // 4.5 s later the scared one runs away and the stalker has reached its peek.
            Assert.Equal(stalking ? Dexter.DexterState.Peeking : Dexter.DexterState.RunningAway, dexter.data.state);
        }

        [Fact]
        public void J41_BottleScaresItOnce_LostTargetSendsItAway()
        {
            var dexter = Spawn();
            Driver.RunFor(0.5f);
            Assert.True(dexter.TakeDamageOnServer(new DamageContext { damageType = DamageType.Bottle }));
            // The bottle hit is accepted, but the boomerang that follows is turned down.
            Assert.False(dexter.OnBoomeranged(null, Vector3.zero, null));
            Driver.RunFor(3.3f);
            Assert.Equal(Dexter.DexterState.RunningAway, dexter.data.state);

            var second = Spawn();
            Driver.RunFor(0.5f);
            me.LostBackroomsChance = true;
            // 200 damage to its target leaves it without one, and it runs away.
            me.TakeDamageOnServer(new DamageContext { damage = 200 });
            Driver.RunFor(0.3f);
            Assert.Equal(Dexter.DexterState.RunningAway, second.data.state);
        }
    }
}
