/*
 * Tests for thrown projectiles on a game started by UsedItemWorld.Play. The cases are a charged
 * bottle throw, how each projectile type handles contact, the window right after a throw, removal
 * below the world, and the cheese that returns as a pickable item. Projectiles are either thrown
 * from the held item or spawned directly by SpawnManager through Throw. A collision is fed in by
 * sending OnCollisionEnter with a Contact from UsedItemWorld and stepping a frame. Results are
 * read from health, from the sounds and ExplosionMessages received by the first remote, and from
 * the projectile's own components.
 */
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J21_ThrowablesTests
    {
        readonly HostedGame game;
        PlayerController Local => game.Local;

        public J21_ThrowablesTests()
        {
            TestWorld.Fresh();
            game = UsedItemWorld.Play();
        }

        [Fact]
        public void J21_AThrownBottleBreaksOnAPlayerForFiftyDamage()
        {
            PlayerController other = game.Join(2, "other");
            Driver.RunFor(2f);
            ItemWorld.Hand<ThrowableProjectileItem>(Local, AllItems.ThrowableBottle);
            Local.Inventory.AddItem(0, (byte)AllItems.ThrowableBottle);
            int hits = 0;
            // Counts server projectile-hit events; a single contact must raise exactly one.
            WorldServer.OnProjectileHit += d => hits++;

            UsedItemWorld.Charge(45);
            var bottle = UsedItemWorld.Only<ProjectileInAir>();
            // Power after 45 frames: (sin(0.75 s x 2) + 1) / 2 = 0.9987, so Lerp(5, 50) = 49.94.
            Assert.Equal(49.94f, bottle.Rigidbody.velocity.magnitude, 1);
            Assert.Equal(ProjectileType.BOTTLE, bottle.ProjectileType);
            Vector3 point = bottle.transform.position + bottle.transform.forward;
            Driver.Send(bottle.gameObject, "OnCollisionEnter", UsedItemWorld.Contact(other.GetComponent<Collider>(), point, Vector3.back));
            Driver.Step();

            // The other player starts at 100 health, as the theory below shows, so 50 damage
            // leaves 50.
            Assert.Equal(50, other.Health);
            Assert.Equal(1, hits);
            // Hitting a player plays BottleBreakingFlesh, whereas the theory's wall contact plays
            // BottleBreaking.
            Assert.Contains(AudioNetworkedClips.BottleBreakingFlesh, UsedItemWorld.Sounds(game.Remotes[0]));
            Assert.False(bottle.GetComponentInChildren<MeshRenderer>().enabled);
            Assert.True(bottle.Rigidbody.isKinematic);
            // The crack effect is placed 0.02 units from the contact point along the contact
            // normal, Vector3.back.
            Assert.Contains(UnityEngine.Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None), cracks => cracks.transform.position == point + Vector3.back * .02f);
            Driver.RunFor(1f);
            // Unity's overloaded == returns true for a destroyed object, so this checks that the
            // bottle was destroyed within 1 s.
            Assert.True(bottle == null);
        }

        /// <summary>
        /// Spawns on the server at the given point with speed 10 forward, without any hand item or
        /// charge.
        /// </summary>
        static ProjectileInAir Throw(ProjectileType type, Vector3 at, PlayerController thrower) =>
            SpawnManager.SpawnProjectileInAir(type, thrower, at, Vector3.forward, 10f);

        [Theory]
        [InlineData(ProjectileType.BOTTLE, false, AudioNetworkedClips.BottleBreaking, 0)]
        [InlineData(ProjectileType.SNOWBALL, true, AudioNetworkedClips.SnowballHit, 0)]
        [InlineData(ProjectileType.CANNONBALL, false, AudioNetworkedClips.SnowballHit, 1)]
        [InlineData(ProjectileType.SEVOR, false, AudioNetworkedClips.WebHit, 0)]
        public void Contact_EachTypeSoundsItsOwnWayAndOnlyTheCannonballExplodes(ProjectileType type, bool onPlayer, AudioNetworkedClips clip, int explosions)
        {
            PlayerController other = game.Join(2, "other");
            Driver.RunFor(2f);
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            var thrown = Throw(type, new Vector3(0f, 50f, 0f), Local);
            Driver.Send(thrown.gameObject, "OnCollisionEnter", UsedItemWorld.Contact(onPlayer ? other.GetComponent<Collider>() : wall, new Vector3(0f, 50f, 1f), Vector3.back));
            Driver.Step();

            Assert.Equal(100, other.Health);
            // Comparing the whole array also fails if any second sound is sent.
            Assert.Equal(new[] { clip }, UsedItemWorld.Sounds(game.Remotes[0]));
            Assert.Equal(explosions, game.Remotes[0].Received<ExplosionMessage>().Count);
        }

        [Fact]
        public void Contact_BehindTheStartIsSkippedAtFirstAndHandledOnceLaterPlayersAreIgnoredAtFirst()
        {
            game.Join(2, "other");
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            var thrown = Throw(ProjectileType.SNOWBALL, new Vector3(0f, 50f, 0f), Local);
            // Kinematic, so the snowball does not move and the contact stays behind its start for
            // the whole test.
            thrown.Rigidbody.isKinematic = true;
            // The contact is 2 units behind the start at z 0, and its normal faces forward.
            Collision behind = UsedItemWorld.Contact(wall, new Vector3(0f, 50f, -2f), Vector3.forward);
            // Right after spawning, the body excludes the Player layer.
            Assert.Equal(LayerMask.GetMask("Player"), (int)thrown.Rigidbody.excludeLayers);

            Driver.Send(thrown.gameObject, "OnCollisionEnter", behind);
            Driver.Step();
            // At first, a contact behind the start makes no sound.
            Assert.Empty(UsedItemWorld.Sounds(game.Remotes[0]));
            Driver.RunFor(.15f);
            // By 0.15 s the Player layer is no longer excluded.
            Assert.Equal(0, (int)thrown.Rigidbody.excludeLayers);
            Driver.RunFor(.05f);

            // After 0.2 s, two contacts sent in the same frame produce one sound, so the contact
            // is handled once.
            Driver.Send(thrown.gameObject, "OnCollisionEnter", behind);
            Driver.Send(thrown.gameObject, "OnCollisionEnter", behind);
            Driver.Step();
            Assert.Single(UsedItemWorld.Sounds(game.Remotes[0]));

            // One that falls out of the world is removed.
            var lost = Throw(ProjectileType.SNOWBALL, new Vector3(0f, -31f, 0f), Local);
            // Spawned at y -31; two frames are enough for it to be destroyed.
            Driver.Step(2);
            Assert.True(lost == null);
        }

        [Fact]
        public void Returnable_BecomesAPickableCheeseAndBouncesWhereTheHookSays()
        {
            GameObject prefab = Driver.Prefab("CHEESE");
            // The CHEESE prefab is assembled here and stored in the pool's thrownProjectiles slot
            // for that type, so the Throw below spawns it. ReturnableInAir is added before
            // DroppedItem.
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<FakeParent>();
            UsedItemWorld.Pool.thrownProjectiles[(int)ProjectileType.CHEESE] = prefab.AddComponent<ReturnableInAir>();
            prefab.AddComponent<DroppedItem>();
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            var cheese = (ReturnableInAir)Throw(ProjectileType.CHEESE, new Vector3(0f, 50f, 0f), Local);
            var item = cheese.GetComponent<DroppedItem>();
            // The spawned returnable carries a DroppedItem that reports the cheese item.
            Assert.True(item.Is(AllItems.ThrowableCheese));

            // The default hook: no bounce.
            Driver.Send(cheese.gameObject, "OnCollisionEnter", UsedItemWorld.Contact(wall, new Vector3(0f, 50f, 1f), Vector3.back));
            // The default hook returns null, so the velocity of 10 forward from Throw is
            // unchanged.
            Assert.Equal(Vector3.forward * 10f, cheese.Rigidbody.velocity);
            // The hook returns a new velocity for Local and null for any other thrower. Because
            // ShouldReturnableBounce is static, the finally block restores a null-returning hook
            // so later tests do not see this one.
            ReturnableInAir.ShouldReturnableBounce = (thrower, r, c, p) => thrower == Local ? Vector3.back * 4f : null;
            try
            {
                Driver.Send(cheese.gameObject, "OnCollisionEnter", UsedItemWorld.Contact(wall, new Vector3(0f, 50f, 1f), Vector3.back));
            }
            finally
            {
                ReturnableInAir.ShouldReturnableBounce = (thrower, r, c, p) => null;
            }
            Assert.Equal(Vector3.back * 4f, cheese.Rigidbody.velocity);
            // The bounce also turns the object to face along its new velocity.
            Assert.Equal(Vector3.back, cheese.transform.forward);

            item.Interact(Local);
            // Three frames after the pickup, the cheese is in the inventory and the thrown object
            // is destroyed.
            Driver.Step(3);
            Assert.True(Local.Inventory.Contains(AllItems.ThrowableCheese));
            Assert.True(cheese == null);
        }
    }
}
