/*
 * Tests for the BoneCrackers arcade game on a 100-unit track whose ground curve is a ramp ending
 * at x 30. The constructor builds the game, starts its menu for the host and presses use so the
 * ride begins. Ride moves the rider past the ramp, then steers the spin through seat 0 input. The
 * tests then check the score texts, the game state and the leaderboard for an upright flip, a
 * plain landing and an upside-down landing.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J35_BoneCrackersTests
    {
        readonly BoneCrackers game;
        readonly PlayerController me;
        readonly RectTransform rider;

        public J35_BoneCrackersTests()
        {
            TestWorld.Fresh();
            var go = InteractableWorld.Net("BoneCrackers");
            game = InteractableWorld.Arcade<BoneCrackers>(go, false);
            var background = go.Child<RectTransform>("Background");
            background.sizeDelta = new Vector2(100f, 10f);
            rider = go.Child<RectTransform>("Rider");
            foreach (string f in new[] { "playerTransform", "shadowTransform", "scoreGainTransform", "tutorialTransform" })
            {
                game.Set(f, f == "playerTransform" ? rider : go.Child<RectTransform>(f));
            }
            foreach (string f in new[] { "playerNameText", "scoreText", "gameoverScoreText", "scoreGainText" })
            {
                game.Set(f, go.Child<TMP_Text>(f));
            }
            // A ramp up to 5 units over 30 % of the track, then a slope down to flat ground.
            var ramp = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f / 0.3f), new Keyframe(0.3f, 1f, 1f / 0.3f, -10f), new Keyframe(0.4f, 0f, -10f, 0f));
            game.Set("background", background).Set("tiresTransforms", new RectTransform[0])
                .Set("dinocan", new[] { go.Child("Dino") }).Set("motorbiker", new[] { go.Child("Biker") })
                .Set("engineSource", go.AddComponent<AudioSource>()).Set("ground", ramp)
                .Set("gravityMultiplier", 1f).Set("startXVelocity", 20f).Set("maximumXVelocity", 20f)
                .Set("maximumYVelocity", 10f).Set("trustForce", AnimationCurve.Linear(0f, 20f, 1f, 20f))
                .Set("groundTrustForceMultiplier", AnimationCurve.Linear(0f, 1f, 1f, 1f))
                .Set("airRotationMultiplier", 720f).Set("maxRotationSpeed", 720f);
            me = TestWorld.Host().Local;
            game.StartMenu(new[] { me }, 1);
            // Two frames let the menu come up before use is pressed for 0.1 s to start the ride.
            Driver.Step(2);
            game.lastInputs[0] = new PlayerInput { useItem = true };
            Driver.RunFor(0.1f);
        }

        string Text(string field) => ((TMP_Text)game.Get(field)).text;

        /// <summary>
        /// Reads seat 0's server-side position: x runs along the track, and z is the spin that Ride
        /// compares in degrees.
        /// </summary>
        Vector3 Rider => ((Vector3[])game.Get("serverPositions"))[0];

        /// Rides up the ramp; after take-off the player spins the rider forward by about `turn` degrees
        /// (spin up for half of it, brake for the rest), watching the rider as it turns.
        void Ride(float turn)
        {
            Assert.Equal(ArcadeBase.ArcadeState.InGame, game.State);
            // x 31 is just past the ramp's top at 30, where the rider leaves the ground.
            Driver.RunUntil(() => Rider.x >= 31f, 600);
            float start = Rider.z;
            for (int frame = 0; frame < 120 && game.State == ArcadeBase.ArcadeState.InGame; frame++)
            {
                float spin = ((Vector3)game.Get("velocity")).z;
                // Spins forward (x = -1) until the rider has turned turn/2 + 5 degrees, then
                // brakes (x = 1) while spin speed exceeds 72, else sends nothing. For turn 360:
                // spin to 185 degrees, then brake. Turn 0 sends no input.
                game.lastInputs[0] = new PlayerInput { x = turn == 0f ? 0f : Rider.z - start < turn / 2f + 5f ? -1f : spin > 72f ? 1f : 0f };
                Driver.Step();
            }
        }

        [Fact]
        public void J35_BoneCrackers_AFlipLandedUprightScoresLandAndFlipBonus()
        {
            // Doubling the rotation limits lets a full flip fit within the air time.
            game.Set("airRotationMultiplier", 1440f).Set("maxRotationSpeed", 1440f);
            Driver.RunUntil(() => Rider.x >= 10f, 600);
            Assert.Equal(me.PlayerData.username, Text("playerNameText"));
            Assert.True(rider.anchoredPosition.y > 1f);
            Ride(360f);
            Assert.Equal(ArcadeBase.ArcadeState.InGame, game.State);
            // A plain upright landing scores 50 (next test), so the flip accounts for the
            // remaining 398.
            Assert.Equal("SCORE: 448", Text("scoreText"));
            Assert.Equal("448", Text("scoreGainText"));
        }

        [Theory]
        [InlineData(0f, "scoreText")]
        [InlineData(180f, "gameoverScoreText")]
        public void J35_BoneCrackers_LandingUprightScores_LandingOffTheSlopeEndsTheGame(float turn, string text)
        {
            game.Set("airRotationMultiplier", 1440f).Set("maxRotationSpeed", 1440f);
            Ride(turn);
            Assert.Equal("SCORE: 50", Text(text));
            // Turn 0 lands upright and keeps playing. Turn 180 lands off the slope, ends the game,
            // shows 50 as the game-over score and adds one leaderboard row.
            Assert.Equal(turn == 0f, game.State == ArcadeBase.ArcadeState.InGame);
            Assert.Equal(turn == 0f ? 0 : 1, ((Transform)game.Get("leaderboardParent")).childCount);
        }
    }
}
