/*
 * Tests LocalizationSystem with tables registered through TestWorld.Lang. Switching language must
 * update live LocalizedTextUI labels, including their font and alignment. Unknown languages are
 * refused or fall back to English, and an English file is created when none exists. Formatting in
 * Localization.Localize and LocalizedString's argument slots is also checked.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J71_LocalizationTests
    {
        public J71_LocalizationTests() => TestWorld.Fresh();

        static TMP_Text LocalizedText(LocalizedString key)
        {
            var go = new GameObject("Label");
            // The object stays inactive while the keyword is set, so the label's start-up code
            // already sees it when the object is activated.
            go.SetActive(false);
            var text = go.AddComponent<TMP_Text>();
            go.AddComponent<LocalizedTextUI>().Set("keyword", key);
            go.SetActive(true);
            return text;
        }

        [Fact]
        public void J71_SetLanguageLocalizesTextsAndFonts()
        {
            TestWorld.Lang("english", new Dictionary<string, string> { ["greet"] = "Hello {0}" });
            TestWorld.Lang("turkish", new Dictionary<string, string> { ["greet"] = "Merhaba {0}" });
            var turkishFont = new TMP_FontAsset();
            var preset = new GameFontsPresetScriptable();
            // Only Turkish gets its own font and centre alignment; other languages use the default
            // font.
            preset.fonts = new[] { new GameFont { langName = "turkish", font = turkishFont, horizontalAlignment = HorizontalAlignmentOptions.Center } };
            preset.defaultFont = new GameFont { font = new TMP_FontAsset() };
            new GameObject("Init").AddComponent<InitUI>().fontsPreset = preset;
            // FontManager.Load reads the preset from InitUI, so the InitUI must exist first.
            FontManager.Load();
            Assert.True(LocalizationSystem.SetLanguage("english"));
            TMP_Text text = LocalizedText(new LocalizedString("greet", "Ali"));
            Assert.Equal("Hello Ali", text.text);
            // A text with a placeholder but no argument shows its raw text.
            Assert.Equal("Hello {0}", new LocalizedString("greet").SimpleLocalize());

            Assert.True(LocalizationSystem.SetLanguage("turkish"));

            Assert.Equal("turkish", LocalizationSystem.CurrentLocalizationName);
            // The switch updates the already-shown label's text, font and alignment without
            // rebuilding it.
            Assert.Equal("Merhaba Ali", text.text);
            Assert.Same(turkishFont, text.font);
            Assert.Equal(HorizontalAlignmentOptions.Center, text.horizontalAlignment);
            // From Turkish the next language is English, and previous returns to Turkish.
            Assert.True(LocalizationSystem.SetNextLanguage());
            Assert.Equal("Hello Ali", text.text);
            Assert.True(LocalizationSystem.SetPreviousLanguage());
            Assert.Equal("turkish", LocalizationSystem.CurrentLocalizationName);
        }

        [Fact]
        public void UnknownLanguageLeavesCurrentAndTryFallsBackToEnglish()
        {
            TestWorld.Lang("english", new Dictionary<string, string> { ["a"] = "A" });
            TestWorld.Lang("turkish", new Dictionary<string, string> { ["a"] = "B" });
            LocalizationSystem.SetLanguage("turkish");

            // An unknown name returns false and keeps Turkish active.
            Assert.False(LocalizationSystem.SetLanguage("klingon"));
            Assert.Equal("B", new LocalizedString("a").SimpleLocalize());

            // TrySetLanguage instead falls back to English and reports success.
            Assert.True(LocalizationSystem.TrySetLanguage("klingon"));
            Assert.Equal("english", LocalizationSystem.CurrentLocalizationName);
            Assert.Equal("A", new LocalizedString("a").SimpleLocalize());
        }

        [Fact]
        public void NothingSetMeansEnglishCreatedEmpty()
        {
            Assert.Equal("", new LocalizedString("anything").SimpleLocalize());
            Assert.Equal("english", LocalizationSystem.CurrentLocalizationName);
            // With nothing registered, English is created as an empty table and a lookup gives "";
            // whitespace is stripped so only the JSON content is compared.
            Assert.Equal("{\"lang\":{}}", File.ReadAllText(LocalizationSystem.GetLanguagePathByName("english")).Replace(" ", "").Replace("\n", "").Replace("\r", ""));
        }

        [Theory]
        [InlineData("missing", new[] { "x" }, "")]
        [InlineData("two", new[] { "x" }, "{0} and {1}")]
        [InlineData("two", new[] { "x", "y" }, "x and y")]
        [InlineData("escaped", new[] { "x" }, "{literal} x")]
        public void LocalizeFormatsOnlyWithEnoughArguments(string key, string[] args, string expected)
        {
            var lang = new Localization { lang = new Dictionary<string, string> { ["two"] = "{0} and {1}", ["escaped"] = "{{literal}} {0}" } };

            Assert.Equal(expected, lang.Localize(key, args));
        }

        [Fact]
        public void OutOfRangeFormatIndexIsIgnored()
        {
            var str = new LocalizedString("k", "a");
            // The string has one argument, so index 3 is out of range and ignored while index 0
            // replaces "a".
            str.SetFormat(3, "z");
            str.SetFormat(0, "b");

            Assert.Equal(new[] { "b" }, str.FormattedTexts);
        }
    }
}
