/*
 * Tests SaveSocket's JSON files in persistentDataPath: defaults written on first load, settings
 * migrated by version or recreated, corrupt lists repaired, settings menu rows and
 * GraphicsSettingsUtil reacting to a settings save. SaveFile and ReadSettings read back what was
 * written to disk, so the checks see the file and not only the in-memory save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class J70_SettingsAndSavesTests
    {
        public J70_SettingsAndSavesTests() => TestWorld.Fresh();

        /// <summary>
        /// Each save kind lives in "&lt;name&gt;.json" under persistentDataPath.
        /// </summary>
        static string SaveFile(string name) => Path.Combine(Application.persistentDataPath, name + ".json");

        static SettingsSave ReadSettings() => JsonConvert.DeserializeObject<SettingsSave>(File.ReadAllText(SaveFile("settings")));

        [Fact]
        public void J70_LoadCreatesDefaultsAndSliderSavesChange()
        {
            int loaded = 0, changed = 0, saved = 0;
            SaveSocket.OnSaveDataLoadedForTheFirstTime.SubscribeToEvent(_ => loaded++);
            SaveSocket.OnSettingsChanged.SubscribeToEvent(_ => changed++);
            SaveSocket.OnGameSaved.SubscribeToEvent(() => saved++);

            // With no files present, Load is expected to raise the first-load and settings-changed
            // events once each and write default settings at version 18 and empty finished and
            // enemiesseen lists.
            SaveSocket.Load();

            SettingsSave s = SaveSocket.CurrentSave.settings;
            Assert.Equal((3f, 10f, 0.8f, 1.5f, 1.65f, 18, true), (s.sensitivityMouse, s.sensitivityController, s.masterVolume, s.voicechatOutputVolume, s.voicechatInputVolume, s.version, s.subtitles));
            Assert.Equal(18, ReadSettings().version);
            Assert.Equal("[]", File.ReadAllText(SaveFile("finished")).Trim());
            Assert.Equal("[]", File.ReadAllText(SaveFile("enemiesseen")).Trim());
            Assert.Equal((1, 1), (loaded, changed));

            // The settings menu's mouse sensitivity row.
            var row = TestWorld.Scene<SliderSetting>("SliderSetting");
            var slider = (Slider)row.Get("slider");
            int changes = 0;
            row.ChangesMade += () => changes++;
            // The tuple gives the slider's min, max and a flag; the getter reads the row's value
            // from the settings and the setter writes an edited value back, boxed as object.
            row.Initialize((0.1f, 10f, false), "set_mouse", x => x.sensitivityMouse, v =>
            {
                SaveSocket.CurrentSave.settings.sensitivityMouse = (float)v;
            });
            // RevertChanges loads the saved value into the slider without raising ChangesMade.
            row.RevertChanges(SaveSocket.CurrentSave.settings);
            Assert.Equal(0, changes);
            // A user change raises ChangesMade once and shows the value with two decimals.
            slider.value = 5.5f;
            Assert.Equal(1, changes);
            Assert.Equal("5.50", ((TMP_Text)row.Get("valueText")).text);

            // StartSaving runs the setter, so the following save writes 5.5 to disk, raising
            // settings-changed a second time and game-saved once.
            row.StartSaving();
            SaveSocket.SaveSettingsOnly();

            Assert.Equal(5.5f, ReadSettings().sensitivityMouse);
            Assert.Equal((2, 1), (changed, saved));
        }

        [Theory]
        [InlineData("{\"version\":16,\"sensitivityMouse\":7,\"headBob\":false,\"cameraLean\":false}", 7f, true, true)]
        [InlineData("{\"version\":17,\"sensitivityMouse\":7,\"headBob\":false,\"cameraLean\":false}", 7f, false, true)]
        [InlineData("{\"version\":18,\"sensitivityMouse\":7,\"headBob\":false,\"cameraLean\":false}", 7f, false, false)]
        [InlineData("{\"version\":19,\"sensitivityMouse\":7,\"headBob\":false,\"cameraLean\":false}", 3f, true, true)]
        [InlineData("{\"version\":16,", 3f, true, true)]
        public void OldSettingsAreMigratedOthersRecreated(string json, float mouse, bool headBob, bool lean)
        {
            File.WriteAllText(SaveFile("settings"), json);

            SaveSocket.Load();

            SettingsSave s = SaveSocket.CurrentSave.settings;
            Assert.Equal((mouse, headBob, lean, 18), (s.sensitivityMouse, s.headBob, s.cameraLean, s.version));
            Assert.Equal(18, ReadSettings().version);
        }

        [Fact]
        public void CorruptFinishedMapsKeepKnownMapNames()
        {
            // The unclosed array holds one known map and one unknown name; Load keeps only names
            // found in App.MAPS and rewrites the file.
            File.WriteAllText(SaveFile("finished"), "[\"" + App.MAPS[1] + "\", \"Nowhere\"");
            // An unreadable enemies list is expected to load as empty.
            File.WriteAllText(SaveFile("enemiesseen"), "oops");

            SaveSocket.Load();

            Assert.Equal(new HashSet<string> { App.MAPS[1] }, SaveSocket.CurrentSave.finishedMaps);
            Assert.Empty(SaveSocket.CurrentSave.enemiesSeen);
            Assert.Equal(new[] { App.MAPS[1] }, JsonConvert.DeserializeObject<string[]>(File.ReadAllText(SaveFile("finished"))));
        }

        [Fact]
        public void WrongBoxedValueTypeThrows()
        {
            SaveSocket.Load();
            var toggle = TestWorld.Scene<ToggleSetting>("ToggleSetting");
            toggle.Initialize(null, "set_bob", x => x.headBob, _ => { });

            // The toggle's value is a bool, so a boxed float must throw instead of being
            // converted.
            Assert.Throws<InvalidCastException>(() => toggle.SetValueWithoutNotify(1f));
            // A slider needs the range tuple, so a bare float must throw while it initializes.
            Assert.Throws<InvalidCastException>(() => TestWorld.Scene<SliderSetting>("SliderSetting").Initialize(1f, "set_mouse", x => x.sensitivityMouse, _ => { }));
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(2, false)]
        public void GraphicsUtilTellsWhetherGraphicsAreEnough(int graphicsIndex, bool enough)
        {
            SaveSocket.Load();
            SaveSocket.CurrentSave.settings.graphicsIndex = graphicsIndex;
            // With a minimum of 1, graphicsIndex 1 counts as enough and 2 does not.
            var util = TestWorld.Scene<GraphicsSettingsUtil>("GraphicsSettingsUtil", u => u.Set("minimumGraphicsRequired", 1));
            var got = new List<string>();
            ((UnityEvent<bool>)util.Get("applyIfGraphicsAreEnough")).AddListener(b => got.Add("apply " + b));
            ((UnityEvent<bool>)util.Get("applyReversedIfGraphicsAreEnough")).AddListener(b => got.Add("reversed " + b));
            ((UnityEvent)util.Get("onGraphicsAreEnough")).AddListener(() => got.Add("enough"));
            ((UnityEvent)util.Get("onGraphicsAreNotEnough")).AddListener(() => got.Add("not enough"));

            // The util reacts to the settings save, raising the apply event, the reversed event
            // with the opposite value, and then one of the two enough events, in that order.
            SaveSocket.SaveSettingsOnly();

            Assert.Equal(new[] { "apply " + enough, "reversed " + !enough, enough ? "enough" : "not enough" }, got);
        }
    }
}
