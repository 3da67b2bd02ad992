/*
 * Spawns a CeilingTurret at y 5 with three impact particle prefabs and puts the player 10 units
 * away on z. Shots reads lastBulletIndex as the number of shots fired so far. Each test adds
 * targets with AddTarget, runs the turret through Foes.RunGrounded and reads private fields. These
 * cover the gun's aim, the matcher's model rotation, the pooled impacts and the fire rate.
 */
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J47_CeilingTurretTests
    {
        readonly PlayerController me;
        readonly CeilingTurret turret;
        readonly Transform gun;
        readonly CeilingTurretRotationMatcher matcher;

        public J47_CeilingTurretTests()
        {
            TestWorld.Fresh();
            me = Foes.Host().Local;
            // The map's turret: its gun, the model parts the matcher turns, a tracer and an impact per surface.
            var go = new GameObject("CeilingTurret");
            go.SetActive(false);
            go.transform.position = new Vector3(0f, 5f, 0f);
            go.AddComponent<NetworkIdentity>();
            turret = TestWorld.Fill(go.AddComponent<CeilingTurret>(), 1);
            var impacts = new ParticleSystem[3];
            for (int i = 0; i < 3; i++)
            {
                impacts[i] = Driver.Prefab("Impact" + i).AddComponent<ParticleSystem>();
            }
            TestWorld.Set(turret, "bulletImpactPrefabs", impacts);
            go.SetActive(true);
            NetworkServer.Spawn(go);
            gun = (Transform)TestWorld.Get(turret, "gunParent");
            matcher = (CeilingTurretRotationMatcher)TestWorld.Get(turret, "matcher");
            me.transform.position = new Vector3(0f, 0f, 10f);
        }

        int Shots => (int)TestWorld.Get(turret, "lastBulletIndex");

        [Fact]
        public void J47_GunsDownATarget()
        {
            turret.AddTarget(me.transform);
            Foes.RunGrounded(null, 0.3f);
            // After 0.3 s the top offset is 180. By 1.8 s the gun points within 10 degrees of the
            // player and has fired at least twice, with the minigun turning.
            Assert.Equal(180f, matcher.turretTopRotationOffset);
            Foes.RunGrounded(null, 1.5f);
            Assert.True(Vector3.Angle(gun.forward, me.transform.position - gun.position) < 10f);
            Assert.True(Shots >= 2);
            Assert.True(matcher.minigunRotation > 0f);
            // Nothing blocks the 24-unit ray here: the impact shows at its end, on a general surface, and nobody is hurt.
            var impact = ((ParticleSystem[,])TestWorld.Get(turret, "impactsPool"))[0, 0];
            Assert.Equal(24f, Vector3.Distance(impact.transform.position, gun.position), 0);
            Assert.Equal(100, me.Health);
            Foes.RunGrounded(null, 1.5f);
            // Another 1.5 s brings the top offset back to 0.
            Assert.Equal(0f, matcher.turretTopRotationOffset);
            // Each impact a shot turned on is off again 0.75 s later: none of them stays on after the firing.
            Foes.RunGrounded(null, 0.8f);
            var pool = (ParticleSystem[,])TestWorld.Get(turret, "impactsPool");
            // Only the first Shots slots of row 0 are checked, the ones the shots used.
            for (int i = 0; i < Shots; i++)
            {
                Assert.False(pool[0, i].gameObject.activeSelf);
            }
        }

        [Fact]
        public void J47_OneTargetAtATime()
        {
            var other = new GameObject("Crate").transform;
            other.position = new Vector3(10f, 0f, 0f);
            turret.AddTarget(me.transform);
            turret.AddTarget(other);
            // With two targets queued, the first one added holds the gun for the first 2 s. By 4.5
            // s it has turned to the second.
            Foes.RunGrounded(null, 2f);
            Assert.True(Vector3.Angle(gun.forward, me.transform.position - gun.position) < 10f);
            Foes.RunGrounded(null, 2.5f);
            Assert.True(Vector3.Angle(gun.forward, other.position - gun.position) < 10f);
        }

        [Theory]
        [InlineData(0f, 7, 9)]
        [InlineData(1f, 11, 13)]
        public void J47_ShotRateGrowsWithChaos(float chaos, int min, int max)
        {
            // The chaos value is set before targeting. Over 3.5 s the shot count rises from 7 to 9
            // at chaos 0 to 11 to 13 at chaos 1.
            WorldServer.ChaosValueNormalized = chaos;
            turret.AddTarget(me.transform);
            Foes.RunGrounded(null, 3.5f);
            Assert.InRange(Shots, min, max);
        }
    }
}
