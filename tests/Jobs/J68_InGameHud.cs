/*
 * Tests the in-game HUD through InGameUI's private fields: which of the note, pause, tab and chat
 * screens takes Escape, Enter and Tab first, objective rows sorted by priority, the info text
 * timer, subtitles limited by setting and distance, ad reading and dead-player rows. The
 * constructor registers an English table, loads the save, hosts a game and closes the settings
 * screen before each test. Part and the casts read private fields by name, so renamed fields break
 * these tests.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J68_InGameHudTests
    {
        readonly HostedGame game;
        readonly InGameUI ui;

        public J68_InGameHudTests()
        {
            TestWorld.Fresh();
            // Each key here is a LocalizedString the tests pass to the HUD; the values are what
            // the assertions expect shown.
            TestWorld.Lang("english", new Dictionary<string, string> { ["note"] = "Dear diary", ["ad"] = "Buy now", ["obj_a"] = "Find A", ["obj_b"] = "Find B", ["hi"] = "Hello", ["ann"] = "Ann" });
            LocalizationSystem.SetLanguage("english");
            // Load gives SaveSocket.CurrentSave, whose subtitle setting the subtitle test changes.
            SaveSocket.Load();
            game = TestWorld.Host();
            ui = InGameUI.Instance;
            InitUI.Current.CloseSettings_Btn();
        }

        /// <summary>
        /// Reads one of the UI's private GameObject fields, such as a screen or a prompt, by its
        /// field name.
        /// </summary>
        GameObject Part(string field) => (GameObject)ui.Get(field);

        /// A key press: down for a frame, up for the next.
        static void Press(string button)
        {
            Driver.Press(button);
            Driver.Step(2);
        }

        /// A UI prefab holding a text and an animator, as the HUD's row prefabs do.
        static GameObject RowPrefab(string name)
        {
            GameObject row = Driver.Prefab(name);
            row.AddComponent<RectTransform>();
            row.AddComponent<Animator>();
            TestWorld.Child(row, "Text").AddComponent<TMP_Text>();
            return row;
        }

        [Fact]
        public void J68_EscapeEnterAndTabFollowPriority()
        {
            var note = new GameObject("Note").AddComponent<Note>().Set("translation", (LocalizedString)"note");
            Assert.True(note.CanInteract(game.Local));
            // Reading the note opens its screen and pauses the game, and while it is open the same
            // note refuses further interaction.
            note.Interact(game.Local);
            Assert.True(Part("noteScreen").activeSelf);
            Assert.Equal("Dear diary", ((TMP_Text)ui.Get("noteReadText")).text);
            Assert.True(InGameUI.IsGamePaused);
            Assert.False(note.CanInteract(game.Local));

            // The first Escape only closes the note; the pause menu must stay shut until a second
            // Escape.
            Press("Escape");
            Assert.False(Part("noteScreen").activeSelf);
            Assert.False(Part("pauseMenu").activeSelf);
            Press("Escape");
            Assert.True(Part("pauseMenu").activeSelf);
            Assert.True(InGameUI.IsGamePaused);

            // Tab is held while the pause menu is open, and the tab menu must stay hidden until
            // the game is unpaused.
            Driver.Hold("Tab", true);
            Driver.Step();
            Assert.False(((Animator)ui.Get("tabMenuAnimator")).gameObject.activeSelf);
            Press("Escape");
            Assert.False(InGameUI.IsGamePaused);
            // The frame after unpausing, the still-held Tab is expected to show the tab menu.
            Driver.Step();
            Assert.True(((Animator)ui.Get("tabMenuAnimator")).gameObject.activeSelf);
            Driver.Hold("Tab", false);

            Press("Enter");
            Assert.True(ui.IsChatFieldOpen);
            // With chat open, Escape closes the chat field and does not open the pause menu.
            Press("Escape");
            Assert.False(ui.IsChatFieldOpen);
            Assert.False(Part("pauseMenu").activeSelf);
        }

        [Fact]
        public void ObjectivesShowSortedByPriorityAndComplete()
        {
            ui.Set("objectivePrefab", RowPrefab("Objective"));
            // a is sent first but has uiPriority 2, b has 1, so the expected order Find B, Find A
            // puts the lower number on top.
            var objectives = new[]
            {
                new Objective { name = "a", uiPriority = 2, displayName = "obj_a" },
                new Objective { name = "b", uiPriority = 1, displayName = "obj_b" },
            };
            new GameObject("Objectives").AddComponent<ObjectiveManager>().Set("objectives", objectives);
            var list = (Transform)ui.Get("objectivesParent");

            NetworkServer.SendToReady(new ObjectiveMessage { objectiveName = "a" });
            NetworkServer.SendToReady(new ObjectiveMessage { objectiveName = "b" });
            // The rows are expected to appear within 2.1 s of the messages being sent.
            Driver.RunFor(2.1f);
            Assert.Equal(new[] { "Find B", "Find A" }, list.Cast<Transform>().Select(t => t.GetComponentInChildren<TMP_Text>().text));

            NetworkServer.SendToReady(new ObjectiveMessage { objectiveName = "a", complete = true });
            // Within 3.1 s of completing a, its row must be gone, leaving only b, and the
            // objective marked completed.
            Driver.RunFor(3.1f);
            Assert.Equal("Find B", list.GetComponentInChildren<TMP_Text>().text);
            Assert.Equal(1, list.childCount);
            Assert.True(objectives[0].completed);

            // Activating a name not in the list must log an error containing "gorev".
            string errors = TestWorld.Errors(() => ObjectiveManager.Instance.ActivateObjective("zzz"));
            Assert.Contains("gorev", errors);
        }

        [Fact]
        public void InfoTextShowsThreeSecondsAndDropsNewOnes()
        {
            var info = (TMP_Text)ui.Get("infoText");
            ui.ShowInfoText("note");
            // While the first text shows, this second one is dropped, not queued, so the text
            // stays "Dear diary".
            ui.ShowInfoText("ad");
            Assert.Equal("Dear diary", info.text);
            Driver.RunFor(3.1f);
            Assert.False(Part("infoObject").activeSelf);
            // After the 3 s display has ended, a new text is accepted.
            ui.ShowInfoText("ad");
            Assert.Equal("Buy now", info.text);
        }

        [Theory]
        [InlineData(true, 0f, 1)]
        [InlineData(false, 0f, 0)]
        [InlineData(true, 50f, 0)]
        [InlineData(true, 500f, 1)]
        public void SubtitlesFollowSettingAndRange(bool subtitles, float range, int shown)
        {
            ui.Set("subtitlePrefab", RowPrefab("Subtitle"));
            SaveSocket.CurrentSave.settings.subtitles = subtitles;
            var speaker = new SubtitleDispenser.Speaker { name = "ann", color = Color.red };
            var line = new SubtitleDispenser.SubtitleDelay { delay = 1f, subtitle = "hi" };
            var dispenser = new GameObject("Speech").AddComponent<SubtitleDispenser>().Set("speakers", new[] { speaker })
                .Set("subtitlesSets", new[] { new SubtitleDispenser.SubtitleSet { subtitles = new[] { line } } })
                .Set("maxDistance", range > 0f ? new Optional<float>(range) : default);
            dispenser.transform.position = CameraBasics.Current.transform.position + new Vector3(100f, 0, 0);
            var list = (Transform)ui.Get("subtitlesParent");

            dispenser.Activate();
            // The line has a 1 s delay, so nothing may show at 0.9 s and the row is counted at 1.1
            // s.
            Driver.RunFor(0.9f);
            Assert.Equal(0, list.childCount);
            Driver.RunFor(0.2f);

            Assert.Equal(shown, list.childCount);
            if (shown == 1)
            {
                // The speaker's localized name is wrapped in its colour as hex (red gives FF0000),
                // then a colon and the localized line.
                Assert.Equal("<color=#FF0000>Ann</color>: Hello", list.GetComponentInChildren<TMP_Text>().text);
                Driver.RunFor(5f);
                Assert.Equal(0, list.childCount);
            }
        }

        [Fact]
        public void LookingAtAnAdLetsTheNoteReaderShowIt()
        {
            var ad = new GameObject("Ad").AddComponent<LookableAd>().Set("adName", (LocalizedString)"ad");
            // Looking at the ad must show the lookable prompt before ReadNote can show the ad's
            // text.
            ad.OnStartedLooking(game.Local);
            Assert.True(Part("lookableObject").activeSelf);

            Press("ReadNote");
            Assert.True(Part("noteReadScreen").activeSelf);
            Assert.Equal("Buy now", ((TMP_Text)ui.Get("noteReadText")).text);
            Press("ReadNote");
            ad.OnStoppedLooking();
            // This press comes after looking stopped, so neither the read screen nor the prompt
            // may be open.
            Press("ReadNote");
            Assert.False(Part("noteReadScreen").activeSelf);
            Assert.False(Part("lookableObject").activeSelf);
        }

        [Fact]
        public void DeadPlayerRowShowsOnlyWhileDead()
        {
            // A row exists for the local player from the start, hidden and already holding the
            // username.
            var row = ((Dictionary<PlayerController, DeadPlayerVoiceUI>)ui.Get("deadPlayers"))[game.Local];
            Assert.False(row.gameObject.activeSelf);
            Assert.Equal(game.Local.PlayerData.username, ((TMP_Text)row.Get("usernameText")).text);

            MapDeath.KillLocal(game);

            Assert.True(row.gameObject.activeSelf);
        }
    }
}
