/*
 * Tests for Pong, played through per-seat input on a started server with two empty player slots.
 * Build is shared with the arcade cabinet tests. Choose walks the menu with timed presses on seat
 * 0. In the first test seat 0's paddle tracks the ball until someone wins 3 points, while the loop
 * watches for wall and paddle bounces, goals and scores. The second test plays against bots and
 * expects the human, who sends no input, to lose.
 */
using System;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J36_PongTests
    {
        readonly Pong pong;
        readonly RectTransform p1, p2, ball;

        public J36_PongTests()
        {
            TestWorld.Fresh();
            pong = Build(InteractableWorld.Net("Pong"));
            InteractableWorld.StartServer();
            pong.StartMenu(new PlayerController[2], 2);
            p1 = (RectTransform)pong.Get("player1");
            p2 = (RectTransform)pong.Get("player2");
            ball = (RectTransform)pong.Get("ball");
        }

        /// A Pong screen as the cabinet prefab holds it (inactive until the host spawns it).
        public static Pong Build(GameObject go)
        {
            var pong = InteractableWorld.Arcade<Pong>(go, true);
            var p1 = go.Child<RectTransform>("P1");
            var p2 = go.Child<RectTransform>("P2");
            // Paddles start 250 units either side of centre. Each game needs 3 goals (winAt), and
            // paddles move at 400 units per second.
            p1.anchoredPosition = new Vector2(-250f, 0f);
            p2.anchoredPosition = new Vector2(250f, 0f);
            pong.Set("player1", p1).Set("player2", p2).Set("ball", go.Child<RectTransform>("Ball")).Set("collisionSource", go.AddComponent<AudioSource>())
                .Set("collisionClip", TestWorld.Clip("hit", 0.1f)).Set("goalClip", TestWorld.Clip("goal", 0.1f))
                .Set("player1Tutorial", go.Child("Tut1")).Set("player2Tutorial", go.Child("Tut2"))
                .Set("moveSpeed", 400f).Set("winAt", 3);
            foreach (string f in new[] { "player1PointsText", "player2PointsText", "player1ScoreText", "player2ScoreText", "gameoverSituationText" })
            {
                pong.Set(f, go.Child<TMP_Text>(f));
            }
            return pong;
        }

        string Text(string field) => ((TMP_Text)pong.Get(field)).text;

        /// <summary>
        /// Writes a seat's input, then runs 0.1 s so the menu reads it before the next call.
        /// </summary>
        void Seat(int seat, float z = 0f, bool enter = false)
        {
            pong.lastInputs[seat] = new PlayerInput { z = z, useItem = enter };
            Driver.RunFor(0.1f);
        }

        /// Main menu "play" → play-type page → the chosen type (0 bots, 1 all players).
        void Choose(int type)
        {
            Seat(0, enter: true);
            Seat(0);
            // z is -type: type 0 leaves the selection alone, and type 1 moves it down one option.
            Seat(0, z: -type);
            Seat(0);
            Seat(0, enter: true);
        }

        [Fact]
        public void J36_Pong_PaddlesFollowInput_BallBouncesAndScores_GameEnds()
        {
            Choose(1);
            Assert.Equal(ArcadeBase.ArcadeState.InGame, pong.State);
            var gamer = new GameObject("Gamer");
            // Inactive so the component's Awake does not run. The backing field is set directly to
            // give seat 0 the username ANN.
            gamer.SetActive(false);
            ((PlayerController[])pong.Get("interactingPlayersRef"))[0] = gamer.AddComponent<PlayerController>()
                .Set("<PlayerData>k__BackingField", new MultiplayerAuthenticator.AuthRequestMessage { username = "ANN" });
            pong.lastInputs[0] = new PlayerInput { z = 1f };
            pong.lastInputs[1] = new PlayerInput { z = -1f };
            Driver.RunFor(0.2f);
            // At 400 units per second, 0.2 s moves each paddle about 80 units, so 40 leaves room
            // for frame timing.
            Assert.True(p1.anchoredPosition.y > 40f && p2.anchoredPosition.y < -40f);

            // Seat 0 follows the ball with its paddle; seat 1 lets go.
            pong.lastInputs[1] = default;
            bool wallBounce = false, paddleBounce = false, goalShown = false, saveScored = false;
            Vector2 last = ball.anchoredPosition, lastStep = Vector2.zero;
            // Capped at 20000 frames so a stalled game fails the assertions instead of looping
            // forever.
            for (int i = 0; i < 20000 && pong.State == ArcadeBase.ArcadeState.InGame; i++)
            {
                // Sign of the gap makes seat 0's paddle chase the ball's y at full speed.
                pong.lastInputs[0] = new PlayerInput { z = Math.Sign(ball.anchoredPosition.y - p1.anchoredPosition.y) };
                Driver.Step();
                Vector2 step = ball.anchoredPosition - last;
                // A wall bounce is a flip in the sign of the y step while the ball is more than
                // 150 from centre.
                wallBounce |= step.y * lastStep.y < 0f && Mathf.Abs(ball.anchoredPosition.y) > 150f;
                // A paddle bounce is the x step turning from negative to positive near seat 0's
                // paddle at x -250.
                paddleBounce |= lastStep.x < 0f && step.x > 0f && ball.anchoredPosition.x < -150f;
                goalShown |= Text("player1PointsText") == "1";
                saveScored |= Text("player1ScoreText") == "10";
                (last, lastStep) = (ball.anchoredPosition, step);
            }
            Assert.True(wallBounce && paddleBounce && goalShown && saveScored);
            Assert.Equal(ArcadeBase.ArcadeState.InMenu, pong.State);
            Assert.Equal("PLAYER 1 WON!", Text("gameoverSituationText"));
            // The final goal reaches the texts: the winner's points show winAt, its score what the leaderboard got.
            Assert.Equal("3", Text("player1PointsText"));
            var board = (Transform)pong.Get("leaderboardParent");
            // The winner's score text must equal the score stored in the top leaderboard row.
            Assert.Equal(board.GetChild(0).GetComponent<ArcadeLeaderboardItem>().Score.ToString(), Text("player1ScoreText"));
            var pages = (ArcadeBase.ArcadePage[])pong.Get("pages");
            Assert.True(pages[3].pageObject.activeSelf);
        }

        [Fact]
        public void J36_Pong_AgainstBots_TheBotReturnsTheBall_AndTheHumanLoses()
        {
            Choose(0);
            // With no input from seat 0, the player1 paddle must start moving within 2000 frames
            // while player2 stays at y 0.
            Assert.True(Driver.RunUntil(() => p1.anchoredPosition.y != 0f, 2000));
            Assert.Equal(0f, p2.anchoredPosition.y);
            Assert.True(Driver.RunUntil(() => pong.State != ArcadeBase.ArcadeState.InGame, 40000));
            Assert.Equal("YOU LOST!", Text("gameoverSituationText"));
        }
    }
}
