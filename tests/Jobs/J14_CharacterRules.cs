/*
 * Checks the character rules in EntityUtils and the player controller: finding and picking target
 * players, line of sight, safe-trigger flags, swimming and being carried by moving ground. Each
 * test builds a world with PlayerWorld.Play, places players by hand and drives trigger messages
 * through Driver.Send, then checks the query results or the player's data and transform.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J14_CharacterRulesTests
    {
        public J14_CharacterRulesTests()
        {
            TestWorld.Fresh();
        }

        [Fact]
        public void J14_EnemiesFindTargettablePlayersInSightAndRange()
        {
            HostedGame game = PlayerWorld.Play();
            PlayerController me = game.Local;
            PlayerController bob = game.Join(76561198000000002, "Bob");
            me.transform.position = new Vector3(0f, 0f, 10f);
            bob.transform.position = new Vector3(0f, 0f, 3f);

            // From the origin, Bob at distance 3 is the closest; within range 5 and the 45 degree
            // cone only Bob counts, since the local player is 10 away.
            Assert.Same(bob, EntityUtils.GetClosestTargettablePlayer(Vector3.zero));
            Assert.Same(bob, EntityUtils.GetPlayersThatCanBeSeen(Vector3.zero, Vector3.forward, 45f, 5).Single());
            // This passes although the point is 50 units up, so the range check as asserted
            // ignores height: from (0,9) to (0,10) horizontally is 1, inside the radius of 2.
            Assert.True(EntityUtils.HasAnyCharacterInRange(new Vector3(0f, 50f, 9f), 2f, out ITelvivanCharacter near));
            Assert.Same(me, near);
            // From z 11 with radius 4, the local player is 1 away and Bob 8, so only the local
            // player is returned.
            Assert.Equal(new[] { me }, EntityUtils.GetExplodablesInRange(new Vector3(0f, 0f, 11f), 4f).ToArray());

            bob.InCutscene = true;
            // A player in a cutscene drops out of every target pick; with a predicate that accepts
            // no one, the loneliest and closest picks return null.
            Assert.Same(me, EntityUtils.GetClosestTargettablePlayer(Vector3.zero));
            Assert.Same(me, EntityUtils.CalculateTargetWeightedTowardsLeastParanoid());
            Assert.Null(EntityUtils.CalculateTargetWeightedTowardsLoneliest(x => false));
            Assert.Null(EntityUtils.CalculateTargetWeightedTowardsClosest(Vector3.zero, 0.01f, x => false));

            // The closer of two players in range is picked more often.
            bob.InCutscene = false;
            me.transform.position = new Vector3(0f, 0f, 9f);
            bob.transform.position = new Vector3(0f, 0f, 4f);
            // At distances 9 and 4, Bob is expected in 600 to 900 of 1000 random picks.
            int bobPicked = Enumerable.Range(0, 1000).Count(_ => EntityUtils.CalculateTargetWeightedTowardsClosest(Vector3.zero, 1f / 100f) == bob);
            Assert.InRange(bobPicked, 600, 900);
            // Equal paranoia totals give an even pick.
            bobPicked = Enumerable.Range(0, 1000).Count(_ => EntityUtils.CalculateTargetWeightedTowardsLeastParanoid() == bob);
            Assert.InRange(bobPicked, 400, 600);
        }

        [Theory]
        [InlineData(0f, 0f, 10f, -1f, false, true)]
        [InlineData(0f, 0f, 61f, -1f, false, false)]
        [InlineData(10f, 0f, 5f, -1f, false, false)]
        [InlineData(0f, 0f, -3f, -1f, false, false)]
        [InlineData(0f, 0f, -3f, 4f, false, true)]
        [InlineData(0f, 20f, 5f, -1f, false, false)]
        [InlineData(0f, 20f, 5f, -1f, true, true)]
        public void J14_LineOfSight(float x, float y, float z, float proximity, bool ignorePitch, bool seen)
        {
            // All rows look from the origin along +z with a 45 degree angle and range 60. (0,0,10)
            // is seen; z 61 is past the range; (10,0,5) is about 63 degrees off the ray; (0,0,-3)
            // is behind, but seen with proximity 4 since it is only 3 away; (0,20,5) is too steep
            // unless pitch is ignored.
            Assert.Equal(seen, EntityUtils.HasLineOfSightToPosition(new Ray(Vector3.zero, Vector3.forward), new Vector3(x, y, z), 45f, 60, proximity, ignorePitch));
        }

        [Fact]
        public void J14_SafeTriggersCountEveryColliderAndCombineFlags()
        {
            PlayerController p = PlayerWorld.Play().Local;
            ITelvivanCharacter c = p;
            Collider body = p.GetComponent<CharacterController>();
            var house = new GameObject("House").AddComponent<SafeTrigger>();
            house.SafeFlags = SafeFlags.InHouse | SafeFlags.NoEnemyTargetting;
            var boat = new GameObject("Boat").AddComponent<SafeTrigger>();
            boat.SafeFlags = SafeFlags.OnBoat;

            // The house is entered twice and the boat once, and the flags of both triggers are
            // combined on the character.
            Driver.Send(house.gameObject, "OnTriggerEnter", body);
            Driver.Send(house.gameObject, "OnTriggerEnter", body);
            Driver.Send(boat.gameObject, "OnTriggerEnter", body);
            Assert.Equal(SafeFlags.InHouse | SafeFlags.NoEnemyTargetting | SafeFlags.OnBoat, c.SafeFlags);
            Assert.True(c.HasSafeFlagAny(SafeFlags.OnBoat | SafeFlags.InCabin));
            Assert.False(c.HasSafeFlagAll(SafeFlags.InHouse | SafeFlags.OnBoat));
            // While the character is safe, enemies do not count it as a default target.
            Assert.False(EntityUtils.IsTargettableRuleEnemyDefault(p));

            Driver.Send(boat.gameObject, "OnTriggerExit", body);
            Driver.Send(house.gameObject, "OnTriggerExit", body);
            // The house was entered twice, so after one house exit it still holds the character;
            // the second house exit clears it.
            Assert.True(c.IsSafe);
            Driver.Send(house.gameObject, "OnTriggerExit", body);
            Assert.False(c.IsSafe);
            Assert.True(EntityUtils.IsTargettableRuleEnemyDefault(p));
        }

        [Fact]
        public void J14_SwimInBelowTheSeaAndJumpOut()
        {
            PlayerController p = PlayerWorld.Play().Local;
            ITelvivanCharacter c = p;
            p.Teleport(new Vector3(0f, 3f, 0f));
            p.data.velocityY = 2f;
            // The player is rising at 2, so swimming does not start; at 0 vertical speed it does.
            c.Swim(PlayerInput.None, 5f, 0.02f);
            Assert.False(p.data.isSwimming);

            p.data.velocityY = 0f;
            c.Swim(PlayerInput.None, 5f, 0.02f);
            Assert.True(p.data.isSwimming);

            var jump = PlayerInput.None;
            jump.jump = true;
            c.Swim(jump, 5f, 0.02f);
            Assert.False(p.data.isSwimming);
            // Jumping leaves the water with velocityY = sqrt(2 · 9.81 · 2 · (5 + 1 − y)); at y 3
            // that is sqrt(117.72), about 10.85.
            Assert.Equal(Mathf.Sqrt(2f * 9.81f * 2f * (5f + 1f - p.transform.position.y)), p.data.velocityY, 3);
        }

        [Fact]
        public void J14_RidersAreCarriedByTheActiveGround()
        {
            PlayerController p = PlayerWorld.Play().Local;
            Collider body = p.GetComponent<CharacterController>();
            var raft = new GameObject("Raft").AddComponent<MoveWithGround>();
            var deck = new GameObject("Deck").AddComponent<MoveWithGround>();
            // The deck's Priority is set to 1 through its backing field, so it outranks the raft.
            TestWorld.Set(deck, "<Priority>k__BackingField", 1);
            int entered = 0, exited = 0;
            raft.OnEntered.AddListener(x => entered++);
            raft.OnExited.AddListener(x => exited++);
            p.transform.position = new Vector3(2f, 0f, 0f);

            Driver.Send(raft.gameObject, "OnTriggerEnter", body);
            // Entering twice still raises OnEntered only once.
            Driver.Send(raft.gameObject, "OnTriggerEnter", body);
            Assert.Equal(1, entered);
            Assert.Same(raft, p.ActiveCurrentGround);
            float yaw = p.data.yaw;
            raft.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Driver.Step();
            // Turning the raft 90 degrees about y carries the player from (2,0,0) to (0,0,-2) and
            // adds 90 to the yaw.
            Assert.Equal(0f, p.transform.position.x, 3);
            Assert.Equal(-2f, p.transform.position.z, 3);
            Assert.Equal(yaw + 90f, p.data.yaw, 3);

            Driver.Send(deck.gameObject, "OnTriggerEnter", body);
            // While the player is inside both, the higher-priority deck is active; leaving it
            // hands control back to the raft.
            Assert.Same(deck, p.ActiveCurrentGround);
            Driver.Send(deck.gameObject, "OnTriggerExit", body);
            Assert.Same(raft, p.ActiveCurrentGround);

            Driver.Send(raft.gameObject, "OnTriggerExit", body);
            // After two enters, one exit still leaves the raft active.
            Assert.Same(raft, p.ActiveCurrentGround);
            Driver.Send(raft.gameObject, "OnTriggerEnter", body);
            // RemoveStickable removes the player from the raft outright, even with enters still
            // counted: there is no active ground and no current grounds afterward.
            raft.RemoveStickable(p);
            Assert.Null(p.ActiveCurrentGround);
            Assert.Empty(p.CurrentGrounds);
        }
    }
}
