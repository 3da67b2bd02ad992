/*
 * Tests Shark enemies placed through EnemyScene.Seagate, each made with a 6 s decideToEatTime, and
 * reads their private target field. One test follows a shark circling the local player, pushing
 * them up and lunging. The other checks that two players get different sharks and that targets
 * lapse without new commands.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J50_SharksTests
    {
        readonly HostedGame game;

        public J50_SharksTests()
        {
            TestWorld.Fresh();
            game = TestWorld.Host();
        }

        static Shark Shark(string name) => EnemyScene.Spawn<Shark>(name, s => TestWorld.Set(s, "decideToEatTime", 6f));

        [Fact]
        public void J50_SharkCirclesItsCharacterOnTheWaterThenPushesItUpAndLunges()
        {
            Shark shark = Shark("Shark0"), spare = Shark("Shark1");
            EnemyScene.Seagate(shark, spare);
            PlayerController p = game.Local;
            p.Teleport(new Vector3(5f, 0f, 5f));
            Driver.RunFor(2f);
            Vector3 from = shark.transform.position - p.Position;
            // At 2 s the shark sits at y -0.42, 4 units from the player horizontally. A second
            // later it has gone 90 degrees around, while the spare shark with no character stays
            // at the origin.
            Assert.Equal(-0.42f, shark.transform.position.y, 3);
            Assert.Equal(4f, from.WithoutYAxis().magnitude, 2);
            Driver.RunFor(1f);
            Assert.Equal(90f, Vector3.Angle(from.WithoutYAxis(), (shark.transform.position - p.Position).WithoutYAxis()), 0);
            Assert.Equal(Vector3.zero, spare.transform.position);

            // The push shows as the player's vertical velocity topping 5 within 300 frames. 1.5 s
            // later the shark is within 0.1 units of the player horizontally.
            Assert.True(Driver.RunUntil(() => p.data.velocityY > 5f, 60 * 5));
            Driver.RunFor(1.5f);
            Assert.True((shark.transform.position - p.Position).WithoutYAxis().magnitude < 0.1f);
        }

        [Fact]
        public void OneSharkPerCharacter_WithoutNewCommandsTheyKeepTheirTargetsFor10s()
        {
            Shark first = Shark("Shark0"), second = Shark("Shark1");
            EnemyScene.Seagate(first, second);
            PlayerController other = game.Join(76561198000000002, "Other");
            Driver.RunFor(1f);
            Assert.NotNull(TestWorld.Get(first, "target"));
            Assert.NotNull(TestWorld.Get(second, "target"));
            Assert.NotSame(TestWorld.Get(first, "target"), TestWorld.Get(second, "target"));

            // With both players in cutscenes from the 1 s mark, the targets survive 9 s more and
            // are gone 10.5 s after that.
            game.Local.InCutscene = true;
            other.InCutscene = true;
            Driver.RunFor(9f);
            Assert.NotNull(TestWorld.Get(first, "target"));
            Driver.RunFor(1.5f);
            Assert.Null(TestWorld.Get(first, "target"));
            Assert.Null(TestWorld.Get(second, "target"));
        }
    }
}
