/*
 * Tests a Brainless skinwalker spawned at the origin: a scripted go-and-emote walk, what happens
 * when its lifetime ends with and without vents, damage from bottles and boomerangs, sitting in a
 * seat, and being pushed by a player. Each test drives it with grounded run helpers and reads
 * private fields through TestWorld.Get.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J39_SkinwalkerTests
    {
        readonly HostedGame game;
        readonly SkinwalkerBrainless sk;

        public J39_SkinwalkerTests()
        {
            TestWorld.Fresh();
            game = Foes.Host();
            Foes.Pool(Foes.Character<SkinwalkerBrainless>("Brainless"));
            sk = SpawnManager.SpawnSkinwalkerBrainless(Vector3.zero, 0f);
        }

        /// As a ritual sends it: walk to a point, face its yaw, emote.
        [Fact]
        public void J39_WalksToPointThenEmotes()
        {
            int emoted = -1;
            // A static event; the handler keeps the index of the last emote started.
            GameData.OnStartedEmoting += (who, index) => emoted = index;
            sk.SetLifetime(9999f);
            sk.SetTargetPosition(new Vector3(4f, 0f, 0f));
            sk.NoTargetting = true;
            sk.UsesCustomBehaviour = true;
            sk.ForceLockYaw = true;
            // Walk to (4, 0, 0), face yaw 90, then play emote 1.
            sk.SetCustomBehaviour(new EmoteRitual.SkinwalkerCustomBehaviourGoAndEmote(new Vector3(4f, 0f, 0f), 90f, 1));
            Foes.RunGrounded(sk, 0.5f);
            // Half a second in, it is still walking toward +x and not yet emoting.
            Assert.True(sk.data.velocityXZ.x > 1f && !sk.Anims.IsEmoting);
            Foes.RunGrounded(sk, 2.5f);
            Assert.True((sk.transform.position - new Vector3(4f, 0f, 0f)).magnitude < 0.5f);
            Assert.Equal(90f, sk.data.yaw, 1f);
            Assert.True(sk.Anims.IsEmoting);
            Assert.Equal(1, emoted);
        }

        [Fact]
        public void J39_LifetimeEndWalksToClosestVentAndDiesThere()
        {
            // One vent far away along z and one 3 units away along x; the near one is chosen.
            TestWorld.Vents(new Vector3(0f, 0f, 30f), new Vector3(3f, 0f, 0f));
            sk.SetLifetime(0.4f);
            Foes.RunGrounded(sk, 0.5f);
            // Once its lifetime has run out, asking for the Normal state still leaves it in
            // GoToSomething.
            sk.ChangeState(SkinwalkerBase.SkinwalkerState.Normal);
            Assert.Equal(SkinwalkerBase.SkinwalkerState.GoToSomething, TestWorld.Get(sk, "state"));
            Vector3 last = sk.transform.position;
            // Checks at most 30 steps of 0.1 s each and stops once the object is destroyed, which
            // Unity reports as null.
            for (int i = 0; i < 30 && sk != null; i++)
            {
                last = sk.transform.position;
                Foes.RunGrounded(sk, 0.1f);
            }
            Assert.True(sk == null);
            // The last position seen before it vanished lies within 1.01 of the near vent.
            Assert.True((last - new Vector3(3f, 0f, 0f)).magnitude <= 1.01f);
        }

        [Fact]
        public void J39_LifetimeEndWithoutVentDiesAtOnce()
        {
            TestWorld.Vents();
            sk.SetLifetime(0.2f);
            Foes.RunGrounded(sk, 1.5f);
            Assert.True(sk == null);
        }

        [Fact]
        public void J39_BottleMakesDrunkForFiveSeconds_BoomerangDeals75AndPushes15()
        {
            // Bottle damage of 10 takes health from 100 to 90 and makes it drunk for about five
            // seconds.
            sk.TakeDamageOnServer(new DamageContext { position = new Vector3(1f, 0f, 0f), damage = 10, damageType = DamageType.Bottle });
            Assert.Equal(90, sk.Health);
            Assert.True((bool)TestWorld.Get(sk, "isDrunk"));
            Driver.RunFor(5.1f);
            Assert.False((bool)TestWorld.Get(sk, "isDrunk"));

            // A boomerang deals 75 (90 to 15) and pushes at horizontal speed 15; the second one
            // kills it, and the object is gone two steps later.
            sk.OnBoomeranged(null, new Vector3(-1f, 0f, 0f), null);
            Assert.Equal(15, sk.Health);
            Assert.Equal(15f, sk.data.velocityXZ.magnitude, 3);
            sk.OnBoomeranged(null, new Vector3(-1f, 0f, 0f), null);
            Assert.True(sk.IsDead);
            Driver.Step(2);
            Assert.True(sk == null);
        }

        [Fact]
        public void J39_OccupyingASeatHoldsItAtTheSeatView()
        {
            ForceLook seat = J30_SeatsLadderRideTests.Seat(new Vector3(3f, 0f, 2f));
            Assert.True(seat.SetOccuppier(sk));
            Driver.RunFor(0.5f);
            Assert.Equal(seat.ConstraintTransform.position, sk.transform.position);
        }

        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, false, false)]
        [InlineData(true, true, false)]
        public void J39_PushedByPlayerOnlyWhenGroundedAndPusherNotSmall(bool grounded, bool small, bool pushed)
        {
            // The player stands 1 unit behind it on -z, so a push moves it along +z at speed 5.
            game.Local.transform.position = new Vector3(0f, 0f, -1f);
            game.Local.data.isSmall = small;
            sk.data.isGrounded = grounded;
            sk.Interact(game.Local);
            Assert.Equal(pushed ? 5f : 0f, sk.data.velocityXZ.z, 3);
        }
    }
}
