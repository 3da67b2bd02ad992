/*
 * Tests the Russian roulette table with two seats: whose turn it is, how the chamber advances, the
 * fatal shot that ends the round, and the commands it turns down. The constructor pools a
 * Brainless skinwalker, builds two seats with the seat helper from the seats tests, wires them and
 * the gun parts into the table, and spawns it. The local player sits by interacting and plays with
 * keys; Bob sits and plays by commands sent over his connection.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J38_RussianRouletteTests
    {
        readonly HostedGame game;
        readonly PlayerController me, bob;
        readonly RussianRoulette table;
        readonly ForceLook[] seats;

        public J38_RussianRouletteTests()
        {
            TestWorld.Fresh();
            SaveSocket.Load();
            game = TestWorld.Host();
            bob = game.Join(2, "Bob");
            TestWorld.OnMap();
            me = game.Local;
            Foes.Pool(Foes.Character<SkinwalkerBrainless>("Brainless"));
            seats = new[] { J30_SeatsLadderRideTests.Seat(Vector3.zero), J30_SeatsLadderRideTests.Seat(Vector3.right) };
            foreach (ForceLook seat in seats)
            {
                // Lets a player sit without regard to which way they are facing.
                seat.Set("dontCareAboutDotProduct", true);
            }
            var go = InteractableWorld.Net("Roulette");
            go.SetActive(false);
            table = go.AddComponent<RussianRoulette>();
            table.Set("constraints", seats).Set("gunFakeParent", go.Child<FakeParent>("Gun"))
                .Set("gunRestTransform", go.Child("GunRest").transform).Set("tpsCameraFollow", go.Child("Camera").transform);
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
        }

        int Turn => (int)table.Get("turnIndex");
        int Chamber => (int)table.Get("currentBulletIndex");

        void Sit()
        {
            seats[0].Interact(me);
            // Bob takes the second seat through his own connection.
            seats[1].Call("CanIConstraintPleaseCmd", bob.connectionToClient);
        }

        /// The seated local player's keys: F1 shoot self, F2 shoot the other, F3 pull the trigger.
        static void Key(string key)
        {
            Driver.Press(key);
            // One step after the press lets the game handle the key.
            Driver.Step();
        }

        [Fact]
        public void J38_Roulette_TwoSeatedPlay_MissesAdvanceTheChamber_AHitKillsAndEndsTheGame()
        {
            Sit();
            int bullet = (int)table.Get("bulletIsAt");
            // The bullet sits in chamber 2 to 5, so the first two scripted shots always miss.
            Assert.InRange(bullet, 2, 5);
            Assert.Equal(0, Turn);

            Key("F1");
            Key("F3");
            // A missed shot at oneself keeps the turn (0) but advances the chamber to 1.
            Assert.Equal((0, 1), (Turn, Chamber));
            Key("F2");
            Key("F3");
            // A missed shot at the other player passes the turn to them and advances the chamber
            // to 2.
            Assert.Equal((1, 2), (Turn, Chamber));
            // The wait lets the table get ready for the next shot.
            Driver.RunFor(2.2f);

            // Each in turn shoots the other until the chamber holding the bullet comes.
            while (Chamber < bullet)
            {
                PlayerController next = Turn == 0 ? me : bob;
                table.Call("DecideCmd", false, next.connectionToClient);
                table.Call("ShootCmd", next.connectionToClient);
                Driver.RunFor(2.2f);
            }
            PlayerController shooter = Turn == 0 ? me : bob, target = Turn == 0 ? bob : me;
            table.Call("DecideCmd", false, shooter.connectionToClient);
            table.Call("ShootCmd", shooter.connectionToClient);
            Assert.True(target.IsDead);
            Assert.False(shooter.IsDead);
            // About two seconds after the fatal shot, both seats are empty.
            Driver.RunFor(2.1f);
            Assert.Null(seats[0].OccupierServer);
            Assert.Null(seats[1].OccupierServer);
        }

        [Fact]
        public void J38_Roulette_RejectsOutOfTurn_AndFewerThanTwoSeated()
        {
            seats[0].Interact(me);
            Key("F1");
            Key("F3");
            // With only one player seated, the keys do nothing.
            Assert.Equal(0, Chamber);

            seats[1].Call("CanIConstraintPleaseCmd", bob.connectionToClient);
            table.Call("DecideCmd", true, bob.connectionToClient);
            // It is the local player's turn, so Bob's decision and shot are ignored.
            table.Call("ShootCmd", bob.connectionToClient);
            Assert.Equal(0, Chamber);
        }
    }
}
