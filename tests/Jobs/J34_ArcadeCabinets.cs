/*
 * Tests for an arcade cabinet holding a Pong game, built with J36_PongTests.Build, with two seats.
 * Interacting seats the host at seat 0 and opens the menu. Per-frame look input then drives the
 * game, and interacting again unseats the player and stops it. Input sent for a seat the sender
 * does not hold is dropped. The leaderboard keeps each name's best score, ranked. An arcade hall
 * can lock its machines, forcing players out, and unlock them while ramping the ambience pitch
 * back up.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J34_ArcadeCabinetsTests
    {
        readonly ArcadeMachine machine;
        readonly Pong pong;
        readonly Transform seat;
        readonly PlayerController me;

        public J34_ArcadeCabinetsTests()
        {
            TestWorld.Fresh();
            var go = InteractableWorld.Net("Cabinet");
            pong = J36_PongTests.Build(go);
            machine = go.AddComponent<ArcadeMachine>();
            seat = go.Child("Seat0").transform;
            machine.Set("playerCount", 2).Set("arcadeToPlay", pong).Set("forceLookPositions", new[] { seat, go.Child("Seat1").transform });
            me = TestWorld.Host().Local;
        }

        /// What PlayerInteraction hands the looked-at cabinet each frame.
        void Look(PlayerInput input, int frames = 6)
        {
            // LookUpdate is followed by one frame step, so the game reads the input one frame at a
            // time.
            for (int i = 0; i < frames; i++)
            {
                machine.LookUpdate(input, false, false, default);
                Driver.Step();
            }
        }

        [Fact]
        public void J34_Arcade_SeatOpensTheMenu_InputDrivesIt_LeavingEndsTheGame()
        {
            Assert.Equal(ArcadeBase.ArcadeState.NotPlaying, pong.State);
            machine.Interact(me);
            Assert.Equal(ArcadeBase.ArcadeState.InMenu, pong.State);
            Assert.Equal(seat, me.ConstraintClient.Value);

            // Press, release, press: the released frames between the two presses make them
            // separate, and the test expects the game to reach InGame.
            Look(new PlayerInput { useItem = true });
            Look(default);
            Look(new PlayerInput { useItem = true });
            Assert.Equal(ArcadeBase.ArcadeState.InGame, pong.State);
            // Twelve frames holding z = 1 must move the player2 paddle above its starting y of 0.
            Look(new PlayerInput { z = 1f }, 12);
            Assert.True(((RectTransform)pong.Get("player2")).anchoredPosition.y > 0f);

            machine.Interact(me);
            Assert.False(me.ConstraintClient.Enabled);
            Assert.Equal(ArcadeBase.ArcadeState.NotPlaying, pong.State);
        }

        [Fact]
        public void J34_Arcade_InputForASeatTheSenderDoesNotHold_IsIgnored()
        {
            machine.Interact(me);
            // The host holds only seat 0, so seat 1's input stays at 0 while seat 0's x arrives.
            machine.GetInputFromClientCmd(1, new PlayerInput { z = 1f });
            machine.GetInputFromClientCmd(0, new PlayerInput { x = 1f });
            Assert.Equal(0f, pong.lastInputs[1].z);
            Assert.Equal(1f, pong.lastInputs[0].x);
        }

        [Fact]
        public void J34_Arcade_GameOver_KeepsEachNamesBestScore_Ranked()
        {
            // Across the two rounds ANN's best is 40 and BOB's 30, so two rows are expected,
            // ranked ANN then BOB. The winner index 1 in the last call gives "PLAYER 2 WON!".
            pong.GameOver(new[] { ("ANN", 10UL), ("BOB", 30UL) }, 0);
            pong.GameOver(new[] { ("ANN", 40UL), ("BOB", 20UL) }, 1);
            var board = (Transform)pong.Get("leaderboardParent");
            Assert.Equal(2, board.childCount);
            string Row(int i, string part) => ((TMP_Text)board.GetChild(i).GetComponent<ArcadeLeaderboardItem>().Get(part)).text;
            Assert.Equal(("1.", "ANN", "40"), (Row(0, "gradeText"), Row(0, "usernameText"), Row(0, "scoreText")));
            Assert.Equal(("2.", "BOB", "30"), (Row(1, "gradeText"), Row(1, "usernameText"), Row(1, "scoreText")));
            Assert.Equal("PLAYER 2 WON!", ((TMP_Text)pong.Get("gameoverSituationText")).text);
        }

        [Fact]
        public void J34_ArcadeHall_LockForceQuitsAndShutsDown_UnlockRampsThePitch()
        {
            var hall = new GameObject("Hall");
            hall.SetActive(false);
            var adjuster = hall.AddComponent<ArcadeAmbienceAdjuster>();
            var ambience = hall.AddComponent<AudioSource>();
            ambience.clip = TestWorld.Clip("ambience", 0.1f);
            adjuster.Set("arcadeMachinesParent", machine.transform).Set("src", ambience)
                .Set("source", hall.AddComponent<VolumeMultiple>()).Set("modifiers", new AudioBehindWallModifier[0]);
            hall.SetActive(true);
            // One frame passes with the hall set up before the host sits down.
            Driver.Step();
            machine.Interact(me);

            adjuster.LockArcades();
            Assert.False(me.ConstraintClient.Enabled);
            Assert.Equal(ArcadeBase.ArcadeState.NotPlaying, pong.State);
            Assert.True(((GameObject)pong.Get("shutdownIndicator")).activeSelf);
            Assert.False(machine.CanInteract(me));

            adjuster.UnlockArcades();
            // Unlocking starts the pitch near 0.1; after 4.1 s it is back at 1 and the cabinet is
            // usable again.
            Assert.Equal(0.1f, ambience.pitch, 2);
            Driver.RunFor(4.1f);
            Assert.Equal(1f, ambience.pitch);
            Assert.True(machine.CanInteract(me));
        }
    }
}
