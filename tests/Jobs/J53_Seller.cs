/*
 * Drives a called-in seller car through its lifecycle on a hosted game with one remote watcher.
 * The constructor builds and pools the car prefab, spawns the seller manager with straight-line
 * come and go curves, and puts the call point's two markers on the z axis. Each test activates the
 * point, advances simulated time with Driver.RunFor, and checks the car's position, animator
 * state, player health and velocity, and the messages the watcher received. Both players start at
 * z -30, well away from the stop at z 20, so distance to the car only matters where a test
 * teleports someone closer.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J53_SellerTests
    {
        readonly HostedGame game;
        readonly RemoteClient watcher;
        readonly YozgatSellerPoint point;

        public J53_SellerTests()
        {
            TestWorld.Fresh();
            game = TestWorld.Host();
            game.Local.data.noclip = true; // (no ground under the player)
            game.Local.Teleport(new Vector3(0f, 0f, -30f));
            PlayerController other = game.Join(76561198000000002, "Watcher");
            other.data.noclip = true;
            other.Teleport(new Vector3(0f, 0f, -30f));
            // The remote side of the joined player, whose received Audio3DMessage and
            // ExplosionMessage lists the tests read.
            watcher = game.Remotes[0];

            GameObject car = Driver.Prefab("Seller");
            car.AddComponent<NetworkIdentity>();
            car.AddComponent<AudioSource>();
            var hit = TestWorld.Child(car, "Hit");
            // The hit child needs a trigger collider, because the third test sends OnTriggerEnter
            // to it.
            hit.AddComponent<BoxCollider>().isTrigger = true;
            hit.AddComponent<HitTrigger>();
            EnemyScene.Pool(TestWorld.Fill(car.AddComponent<YozgatSeller>(), 1));
            // The curves map 0 to 0 and 1 to 1, so no easing shapes the arrival or the departure.
            var linear = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            var manager = EnemyScene.Spawn<YozgatSellerManager>("Sellers", m => { m.comeCurve = linear; m.goCurve = linear; });
            // The think object gets this manager in its sellerManager field, and the first test
            // reads it back through YozgatThink.SellerManager.
            EnemyScene.Make<YozgatThink>("YozgatThink", t => TestWorld.Set(t, "sellerManager", manager), false);
            point = EnemyScene.Make<YozgatSellerPoint>("SellerPoint");
            ((Transform)TestWorld.Get(point, "point1")).position = new Vector3(0f, 0f, 40f);
            ((Transform)TestWorld.Get(point, "point2")).position = new Vector3(0f, 0f, 20f);
        }

        /// <summary>
        /// The first seller found in the scene, or null when none has spawned yet or the last one
        /// was destroyed.
        /// </summary>
        static YozgatSeller Seller => Object.FindFirstObjectByType<YozgatSeller>();

        [Fact]
        public void J53_CalledCarDrivesInWaitsForNobodyNearThenDrivesAwayAndIsGone()
        {
            point.Activate();
            Assert.Equal(new Vector3(0f, 2.86f, 40f), ((ParticleSystem)TestWorld.Get(YozgatThink.SellerManager, "teleportParticle")).transform.position);
            // No car after 0.9 s but one after 1.1 s, already moved below z 40, so the car appears
            // between those times and starts driving toward point2.
            Driver.RunFor(0.9f);
            Assert.Null(Seller);
            Driver.RunFor(0.2f);
            YozgatSeller seller = Seller;
            Assert.True(seller.transform.position.z < 40f);
            Driver.RunFor(2.7f);
            // At 3.8 s after activation the car sits exactly on point2 at z 20.
            Assert.Equal(new Vector3(0f, 0f, 20f), seller.transform.position);

            // Someone near keeps it waiting.
            game.Local.Teleport(new Vector3(0f, 0f, 25f));
            // A player at z 25, 5 units from the stop, keeps the car parked for 14 more seconds.
            Driver.RunFor(14f);
            Assert.Equal(new Vector3(0f, 0f, 20f), seller.transform.position);
            game.Local.Teleport(new Vector3(0f, 0f, -30f));
            Driver.RunFor(1.1f);
            // Within 1.1 s of the player leaving, the animator is already in DriveAway.
            Assert.True(((Animator)TestWorld.Get(seller, "anim")).GetCurrentAnimatorStateInfo(0).IsName("DriveAway"));
            Driver.RunFor(4.8f);
            // Unity's overloaded == reports a destroyed object as null; Assert.Null would still
            // see the live C# reference.
            Assert.True(seller == null);

            // Gone and past its 15 s cooldown: it can be called again.
            point.Activate();
            Driver.RunFor(1.1f);
            Assert.NotNull(Seller);
        }

        [Fact]
        public void OneSellerAtATimeAnd15sCooldown()
        {
            point.Activate();
            Driver.RunFor(1.1f);
            YozgatSeller first = Seller;
            // A second call 1.1 s after the first still leaves exactly one seller.
            point.Activate();
            Driver.RunFor(1.1f);
            Assert.Single(Object.FindObjectsByType<YozgatSeller>(FindObjectsSortMode.None));

            // Removed at once (boxed), yet the cooldown still holds the next call back.
            first.OnBoxedOnServer(new Vector3(0f, 1f, 0f), Vector3.forward, 1f);
            // Boxed at 2.2 s, the car is gone by 5.3 s. A call then, checked at 6.4 s, is still
            // within the 15 s cooldown, so nothing spawns.
            Driver.RunFor(3.1f);
            Assert.True(first == null);
            point.Activate();
            Driver.RunFor(1.1f);
            Assert.Null(Seller);
        }

        [Fact]
        public void BoxingSpinsItAwayAndExplodesIt_HitsPushCharacters()
        {
            // The test places the enemy scene on the map before calling the car, and lets 4 s pass
            // before the hit.
            EnemyScene.OnMap();
            point.Activate();
            Driver.RunFor(4f);
            YozgatSeller seller = Seller;
            var hit = seller.GetComponentInChildren<HitTrigger>();
            ((UnityEngine.Events.UnityEvent<IDamagable>)TestWorld.Get(hit, "OnGivenDamage")).AddListener(seller.OnHitAnyDamagable);
            game.Local.Teleport(new Vector3(0f, 0f, 22f));
            // The player at z 22 stands just past the parked car at z 20. The asserts then show 78
            // health left, an XZ speed of 13.42 and a push toward +z, away from the car.
            Driver.Send(hit.gameObject, "OnTriggerEnter", game.Local.GetComponent<CharacterController>());
            Assert.Equal(78, game.Local.Health);
            Assert.Equal(13.42f, game.Local.data.velocityXZ.magnitude, 2);
            Assert.True(game.Local.data.velocityXZ.z > 0f);
            Assert.Equal(26, watcher.Received<Audio3DMessage>().Last().index);

            // Boxed toward +z, the car is past z 100 after 1 s and destroyed by 3.1 s, with
            // exactly one Generic explosion sent to the watcher.
            seller.OnBoxedOnServer(new Vector3(0f, 1f, 0f), Vector3.forward, 1f);
            Driver.RunFor(1f);
            Assert.True(seller.transform.position.z > 100f);
            Driver.RunFor(2.1f);
            Assert.True(seller == null);
            Assert.Equal(ExplosionType.Generic, watcher.Received<ExplosionMessage>().Single().explosionType);
        }
    }
}
