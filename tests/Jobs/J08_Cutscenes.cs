/*
 * Tests for cutscene playback and the shared skip vote. Each constructor starts a fresh world with
 * a CinematicSkipper; Cutscene() builds a CinematicHandler with a 30-second PlayableDirector,
 * counts its OnSkipped and OnEnded events and spawns it. Tests activate a cutscene, hold the Skip
 * input through Driver and read the skip bar from InGameUI, checking the static
 * CinematicHandler.ActiveCinematic as cutscenes start, get skipped or run out.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class J08_CutscenesTests
    {
        readonly CinematicSkipper skipper;
        /// <summary>
        /// Bumped by the OnSkipped and OnEnded listeners that Cutscene() adds to every handler it
        /// builds.
        /// </summary>
        int skippedCount, endedCount;

        public J08_CutscenesTests()
        {
            TestWorld.Fresh();
            // The skip bar lives with the players, so it tracks everyone from the start of the game.
            var go = new GameObject("CinematicSkipper");
            go.AddComponent<NetworkIdentity>();
            skipper = go.AddComponent<CinematicSkipper>();
        }

        CinematicHandler Cutscene(bool playAtStart = false)
        {
            var go = new GameObject("Cinematic");
            // Kept inactive while the director and playAtStart are set, so the handler first wakes
            // with them in place; with playAtStart true it becomes the active cinematic on spawn.
            go.SetActive(false);
            go.AddComponent<NetworkIdentity>();
            var handler = go.AddComponent<CinematicHandler>();
            var director = TestWorld.Child(go, "Director").AddComponent<PlayableDirector>();
            director.duration = 30;
            TestWorld.Set(handler, "director", director);
            handler.playAtStart = playAtStart;
            ((UnityEngine.Events.UnityEvent)TestWorld.Get(handler, "OnSkipped")).AddListener(() => skippedCount++);
            ((UnityEngine.Events.UnityEvent)TestWorld.Get(handler, "OnEnded")).AddListener(() => endedCount++);
            go.SetActive(true);
            NetworkServer.Spawn(go);
            return handler;
        }

        /// <summary>
        /// Fill amount of the private skipImage on the in-game UI, read as the local skip progress
        /// bar.
        /// </summary>
        static float SkipBar => ((Image)TestWorld.Get(InGameUI.Instance, "skipImage")).fillAmount;

        [Fact]
        public void J08_TheCutsceneIsSkippedOnceEveryoneHasSkipped()
        {
            HostedGame game = TestWorld.Host();
            PlayerController guest = game.Join(2, "Guest");
            CinematicHandler cutscene = Cutscene();
            CinematicHandler ended = null;
            System.Action<CinematicHandler> onEnded = x => ended = x;
            CinematicHandler.OnAnyCinematicEnded += onEnded;

            cutscene.Activate();
            Assert.Same(cutscene, CinematicHandler.ActiveCinematic);
            Assert.True(game.Local.InCutscene && guest.InCutscene);

            Driver.Hold("Skip", true);
            Driver.RunFor(0.35f);
            // After 0.35 seconds of holding, the bar is between 0.6 and 0.7 full.
            Assert.InRange(SkipBar, 0.6f, 0.7f);
            Driver.RunFor(0.5f);
            Driver.Hold("Skip", false);
            Driver.Step(10);
            Assert.Equal(1f, SkipBar);
            // The host's bar stays full but the cutscene keeps playing, because the guest has not
            // skipped yet.
            Assert.Same(cutscene, CinematicHandler.ActiveCinematic);

            // The guest's skip arrives through its own connection; OnSkipped fires at once, and
            // the cutscene ends within the next two steps.
            skipper.Call("ISkippedCmd", guest.connectionToClient);
            Assert.Equal(1, skippedCount);
            Driver.Step(2);
            CinematicHandler.OnAnyCinematicEnded -= onEnded;

            Assert.Null(CinematicHandler.ActiveCinematic);
            Assert.Same(cutscene, ended);
            Assert.Equal(1, endedCount);
            Assert.False(game.Local.InCutscene || guest.InCutscene);
            // The bar is reset to empty once the cutscene ends.
            Assert.Equal(0f, SkipBar);
        }

        [Fact]
        public void SkipStateResetsForTheNextCutsceneWhichCanAlsoEndByItself()
        {
            TestWorld.Host();
            CinematicHandler cutscene = Cutscene(playAtStart: true);
            Assert.Same(cutscene, CinematicHandler.ActiveCinematic);
            // Round 1 skips the cutscene that played at start and round 2 reactivates and skips it
            // again, which only passes if the earlier skip state was cleared; with only the host
            // present its own skip is enough.
            for (int i = 1; i <= 2; i++)
            {
                if (i == 2)
                {
                    cutscene.Activate();
                }
                Driver.Hold("Skip", true);
                Driver.RunFor(1);
                Driver.Hold("Skip", false);
                Driver.Step(2);
                Assert.Null(CinematicHandler.ActiveCinematic);
                Assert.Equal((i, i), (skippedCount, endedCount));
            }

            cutscene.Activate();
            // Left alone, the cutscene is still active at 29 seconds and gone after 30.1, matching
            // the 30-second director; this end adds to endedCount but not to skippedCount.
            Driver.RunFor(29);
            Assert.Same(cutscene, CinematicHandler.ActiveCinematic);
            Driver.RunFor(1.1f);
            Assert.Null(CinematicHandler.ActiveCinematic);
            Assert.Equal((2, 3), (skippedCount, endedCount));
        }
    
        [Fact]
        public void ALateJoinerStartsTheCutsceneWhereItIs()
        {
            TestWorld.Host();
            CinematicHandler cutscene = Cutscene(), joinerView = Cutscene();
            cutscene.Activate();
            Driver.RunFor(5);
            var state = new NetworkWriter();
            // Full serialization of a cutscene 5 seconds in, the state a late joiner receives.
            cutscene.OnSerialize(state, true);

            joinerView.OnDeserialize(new NetworkReader(state.ToArray()), true);
            Assert.Same(joinerView, CinematicHandler.ActiveCinematic);
            // The joiner's director is expected at 5 seconds, compared to one decimal place.
            Assert.Equal(5, ((PlayableDirector)TestWorld.Get(joinerView, "director")).time, 1);
            joinerView.Skip();
        }
    }
}
