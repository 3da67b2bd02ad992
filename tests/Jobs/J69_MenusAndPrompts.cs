/*
 * Exercises pause-menu player rows (name, volume, kick), confirm popups that act only on yes,
 * button hover sound and animation, and the switch between controller and keyboard prompts and
 * sensitivity. Host loads the saves, hosts a game, closes settings and gives InitUI a popup asset
 * for every AllPopups value with both buttons. Any popup a test raises can then be answered with
 * Enter (yes) or Escape (no) through Press. Press advances two frames after the key so the popup
 * has acted before the test asserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class J69_MenusAndPromptsTests
    {
        public J69_MenusAndPromptsTests() => TestWorld.Fresh();

        /// A hosted game with its saves loaded and the Init scene's popup assets, settings closed.
        static HostedGame Host()
        {
            SaveSocket.Load();
            HostedGame game = TestWorld.Host();
            InitUI.Current.CloseSettings_Btn();
            InitUI.Current.Set("popups", Enum.GetValues<AllPopups>().Select(p => new PopupScriptable { popup = p, haveYesButton = true, haveNoButton = true }).ToArray());
            return game;
        }

        static void Press(string button)
        {
            Driver.Press(button);
            Driver.Step(2);
        }

        [Fact]
        public void J69_HostKicksAnotherPlayerFromThePauseRow()
        {
            HostedGame game = Host();
            PlayerController bob = game.Join(76561198000000002, "Bobby Tables The Third");
            var rows = (Dictionary<PlayerController, EscapePlayerUI>)InGameUI.Instance.Get("escapePlayers");
            EscapePlayerUI own = rows[game.Local], other = rows[bob];
            GameObject Kick(EscapePlayerUI row) => (GameObject)row.Get("kickButton");

            // The long join name is expected on the row cut to its first 13 characters, trailing
            // space included.
            Assert.Equal("Bobby Tables ", ((TMP_Text)other.Get("nameText")).text);
            // Only other players' rows show a volume slider. The kick button appears only while
            // hovering another player's row and hides on exit.
            Assert.False(((GameObject)own.Get("volumeObject")).activeSelf);
            Assert.True(((GameObject)other.Get("volumeObject")).activeSelf);
            own.OnPointerEnter(null);
            Assert.False(Kick(own).activeSelf);
            other.OnPointerEnter(null);
            Assert.True(Kick(other).activeSelf);
            other.OnPointerExit(null);
            Assert.False(Kick(other).activeSelf);

            other.OnKickPressed_Btn();
            // Kicking asks first: exactly one popup, which Enter confirms.
            Assert.Equal(1, InitUI.PopupManager.GetPopupCount);
            Press("Enter");

            RemoteClient remote = game.Remotes.Last();
            // The kicked client gets exactly one KickMessage. 0.6 s later its connection has no
            // player object and it has left AllPlayers.
            Assert.Single(remote.Received<KickMessage>());
            Driver.RunFor(0.6f);
            Assert.Null(remote.connection.identity);
            Assert.DoesNotContain(bob, PlayerController.AllPlayers);
        }

        [Fact]
        public void PauseRowMadeAfterTheVoiceSpawnedSetsItsVolume()
        {
            HostedGame game = Host();
            PlayerController bob = game.Join(76561198000000002, "Bob");
            J12_VoiceProximityTests.Voice(bob);

            // The row is made by reflection after the voice already exists, so its volume slider
            // must reach that existing voice.
            InGameUI.Instance.Call("SpawnEscapePlayer", bob);
            var rows = (Dictionary<PlayerController, EscapePlayerUI>)InGameUI.Instance.Get("escapePlayers");
            rows[bob].OnChangeVolume(0.5f);
            Assert.Equal(0.5f, bob.VoicechatVolume);
        }

        [Fact]
        public void ConfirmPopupsActOnlyOnYes()
        {
            Host();
            var buttons = new GameObject("Buttons").AddComponent<ButtonFunctions>();

            // Escape answers no: the popup closes, nothing quits, and the same key press leaves
            // the game unpaused.
            buttons.QuitGame_Btn();
            Press("Escape");
            Assert.Equal(0, InitUI.PopupManager.GetPopupCount);
            Assert.False(Driver.QuitRequested);
            Assert.False(InGameUI.IsGamePaused);

            buttons.QuitGame_Btn();
            // Enter answers yes and requests quit, without the Enter also opening the chat field.
            Press("Enter");
            Assert.True(Driver.QuitRequested);
            Assert.False(InGameUI.Instance.IsChatFieldOpen);
        }

        [Fact]
        public void ButtonsSoundAndAnimateOnlyWhenInteractable()
        {
            Host();
            InitUI.Current.Set("hoverClip", AudioClip.Create("hover", 44100, 1, 44100, false));
            var uiSource = (AudioSource)InitUI.Current.Get("uiSource");
            var go = new GameObject("Button");
            var button = go.AddComponent<Button>();
            var animator = go.AddComponent<Animator>();
            var anim = go.AddComponent<ButtonAnimation>();

            // While the button is not interactable, hovering plays no sound. Once it is, hovering
            // plays the UI clip and moves the animator to Enter, and leaving moves it to Exit.
            button.interactable = false;
            anim.OnPointerEnter(null);
            Assert.False(uiSource.isPlaying);
            button.interactable = true;
            anim.OnPointerEnter(null);
            Assert.True(uiSource.isPlaying);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Enter"));
            anim.OnPointerExit(null);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Exit"));
        }

        [Fact]
        public void ControllerUseSwitchesPromptsAndSensitivity()
        {
            SaveSocket.Load();
            new GameObject("Detector").AddComponent<ControllerDetector>();
            Sprite pad = new Sprite(), keys = new Sprite();
            var prompt = TestWorld.Scene<ButtonPromptUI>("ButtonPromptUI", p => p.Set("controller", pad).Set("keyboard", keys));
            var image = (Image)prompt.Get("key");
            Assert.Same(keys, image.sprite);

            // Joystick input is ignored while enableController is off in the settings: no
            // controller mode, and keyboard sensitivity 3.
            Driver.SetAxis("Horizontal Joy", 1f);
            Driver.RunFor(0.1f);
            Assert.False(ControllerDetector.IsUsingController);
            Assert.Equal(3f, ControllerDetector.currentSensitivity);

            // With the setting on, the same input switches to controller mode, sensitivity 10 and
            // the pad sprite.
            SaveSocket.CurrentSave.settings.enableController = true;
            Driver.RunFor(0.1f);
            Assert.True(ControllerDetector.IsUsingController);
            Assert.Equal(10f, ControllerDetector.currentSensitivity);
            Assert.Same(pad, image.sprite);

            Driver.SetAxis("Horizontal Joy", 0f);
            // A small mouse move of 0.05 keeps controller mode, while 0.5 switches back to
            // keyboard and its sprite.
            Driver.SetAxis("Mouse X", 0.05f);
            Driver.RunFor(0.1f);
            Assert.True(ControllerDetector.IsUsingController);
            Driver.SetAxis("Mouse X", 0.5f);
            Driver.RunFor(0.1f);
            Assert.False(ControllerDetector.IsUsingController);
            Assert.Same(keys, image.sprite);
        }
    }
}
