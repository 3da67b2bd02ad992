/*
 * Checks Ceilingwalker_Timothy and the WebInAir projectile it fires; the constructor pools a web
 * prefab with a rigidbody and a sphere collider. Hit builds a Collision with one contact at the
 * struck collider's position and an upward normal, and the tests send it to a web's
 * OnCollisionEnter. One test follows a walker from pursuit to a webbed player. The other counts
 * decal clones by name after a wall hit.
 */
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Tests
{
    public class J46_CeilingwalkerTests
    {
        readonly PlayerController me;
        readonly WebInAir webPrefab;

        public J46_CeilingwalkerTests()
        {
            TestWorld.Fresh();
            me = Foes.Host().Local;
            GameObject web = Driver.Prefab("Web");
            web.AddComponent<NetworkIdentity>();
            web.AddComponent<Rigidbody>();
            web.AddComponent<SphereCollider>();
            webPrefab = TestWorld.Fill(web.AddComponent<WebInAir>(), 0);
            Foes.Pool(webPrefab);
        }

        static Collision Hit(Collider what) => new Collision
        {
            collider = what,
            contacts = new[] { new ContactPoint { point = what.transform.position, normal = Vector3.up } }
        };

        [Fact]
        public void J46_FollowsTargetShootsWebAndWebsThePlayer()
        {
            var go = new GameObject("Ceilingwalker");
            go.SetActive(false);
            go.transform.position = new Vector3(0f, 3f, 0f);
            go.AddComponent<NetworkIdentity>();
            var agent = go.AddComponent<NavMeshAgent>();
            var walker = TestWorld.Fill(go.AddComponent<Ceilingwalker_Timothy>(), 0);
            // Min and max both set to 1 fix the time between shots at one second, so the timings
            // below are exact.
            TestWorld.Set(walker, "shootIntervalMin", 1f);
            TestWorld.Set(walker, "shootIntervalMax", 1f);
            go.SetActive(true);
            NetworkServer.Spawn(go);
            me.transform.position = new Vector3(0f, 0f, 10f);

            // The player is 10 units ahead on z. At 0.8 s the walker is moving toward them; by 1.2
            // s it has stopped to shoot. By 1.7 s a web flies along +z within 1 degree and Shoot
            // plays, and a second later it walks again.
            Foes.RunGrounded(null, 0.8f);
            Assert.True(go.transform.position.z > 1f);
            Assert.False(agent.isStopped);
            Foes.RunGrounded(null, 0.4f);
            Assert.True(agent.isStopped);
            Foes.RunGrounded(null, 0.5f);
            var web = Object.FindFirstObjectByType<WebInAir>();
            Assert.NotNull(web);
            Assert.True(Vector3.Angle(web.GetComponent<Rigidbody>().velocity, Vector3.forward) < 1f);
            Assert.Equal(Animator.StringToHash("Shoot"), ((Animator)TestWorld.Get(walker, "anim")).GetCurrentAnimatorStateInfo(0).shortNameHash);
            Foes.RunGrounded(null, 1f);
            Assert.False(agent.isStopped);

            // When the web hits the player's controller, the player is webbed and the web's
            // collider goes off at once. The web is gone within 1.1 s, and the player is free
            // again by 3.1 s.
            Driver.Send(web.gameObject, "OnCollisionEnter", Hit(me.GetComponent<CharacterController>()));
            Assert.True(me.IsWebbed);
            Assert.False(web.GetComponent<Collider>().enabled);
            Driver.RunFor(1.1f);
            Assert.True(web == null);
            Driver.RunFor(2f);
            Assert.False(me.IsWebbed);
        }

        /// <summary>
        /// Counts live transforms named webPrefab(Clone), the name Unity gives an instance of a
        /// prefab called webPrefab.
        /// </summary>
        static int Decals => System.Array.FindAll(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "webPrefab(Clone)").Length;

        [Fact]
        public void J46_WebOnAWallLeavesADecalFor20sOnce()
        {
            var web = SpawnManager.SpawnWeb(Vector3.zero, Vector3.forward);
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.transform.position = new Vector3(0f, 1f, 2f);
            // The collision is sent twice to check that only one decal results. The decal is still
            // there at 19.5 s and gone at 20 s.
            Driver.Send(web.gameObject, "OnCollisionEnter", Hit(wall));
            Driver.Send(web.gameObject, "OnCollisionEnter", Hit(wall));
            Driver.Step();
            Assert.Equal(1, Decals);
            Driver.RunFor(19.5f);
            Assert.Equal(1, Decals);
            Driver.RunFor(0.5f);
            Assert.Equal(0, Decals);
        }
    }
}
