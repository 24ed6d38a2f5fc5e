/*
 * Loads a two-language localization database from Resources and checks lookups, key search, adding
 * and removing at runtime, and the text, image and font components on one object as the language
 * changes. Forced values override the key, and the language is set back to en-us at the end so
 * later tests see English.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>002_project: Localize, by language, from the database asset in Resources.</summary>
    [Collection("Engine")]
    public class Project002Tests
    {
        /// <summary>
        /// English lists en as a support code and has a bold font; the Korean entry has neither.
        /// Both define HELLO with a {0} slot and a FLAG sprite.
        /// </summary>
        const string Database = @"{ ""database"": { ""priority"": 1, ""countries"": [
            { ""name"": ""English"", ""code"": ""en-us"", ""supportCodes"": [""en""], ""normalFont"": ""Latin"", ""boldFont"": ""LatinBold"",
              ""texts"": [ { ""key"": ""HELLO"", ""value"": ""Hello {0}"" } ], ""sprites"": [ { ""key"": ""FLAG"", ""value"": ""Art/en"" } ] },
            { ""name"": ""한국어"", ""code"": ""ko-kr"", ""normalFont"": ""Hangul"",
              ""texts"": [ { ""key"": ""HELLO"", ""value"": ""안녕 {0}"" } ], ""sprites"": [ { ""key"": ""FLAG"", ""value"": ""Art/ko"" } ] } ] } }";

        [Fact]
        public void Localize_ShowsTextsSpritesAndFontsOfTheChosenLanguageAndRefreshesThem()
        {
            // The PNG files are empty; the test only reads the sprite names, which come from the
            // file names en and ko.
            TestContent.Folder(("Localize.json", Database), ("Art/en.png", ""), ("Art/ko.png", ""));
            // en is set before Initialize(true) reads the database, and it selects English.
            Localize.SetLanguage("en");
            Localize.Initialize(true);
            Assert.Equal("Hello {0}", Localize.Get<string>("HELLO").value);
            Assert.Null(Localize.GetOrNull<string>("NOPE"));
            // FindKey searches by value and gives back HELLO for its English text.
            Assert.Equal("HELLO", Localize.FindKey("Hello {0}"));
            // Countries[0] is English, so BYE is found while English is current and gone once it
            // is removed.
            Localize.Countries[0].Add(new LocalizeItemString { key = "BYE", value = "Bye" });
            Assert.Equal("Bye", Localize.Get<string>("BYE").value);
            Localize.Countries[0].Remove("BYE");
            Assert.Null(Localize.GetOrNull<string>("BYE"));

            var go = new GameObject("label", typeof(Text), typeof(LocalizeText), typeof(Image), typeof(LocalizeImage), typeof(LocalizeFont));
            var text = go.GetComponent<LocalizeText>();
            // The argument fills the {0} in Hello {0}.
            text.Arguments = new object[] { "Tom" };
            text.Key = "HELLO";
            go.GetComponent<LocalizeImage>().Key = "FLAG";
            // One frame lets the three components apply the text, the sprite and the font.
            EngineHost.Frame();
            Assert.Equal("Hello Tom", go.GetComponent<Text>().text);
            Assert.Equal("en", go.GetComponent<Image>().sprite.name);
            Assert.Equal("Latin", go.GetComponent<Text>().font.name);
            // ForceText and ForceSprite show at once, with no frame, and override the key; they
            // are cleared below so the language change shows keyed values again.
            text.ForceText = "Hi";
            var forced = Sprite.Create(null, default, default);
            go.GetComponent<LocalizeImage>().ForceSprite = forced;
            Assert.Equal("Hi", go.GetComponent<Text>().text);
            Assert.Same(forced, go.GetComponent<Image>().sprite);
            text.ForceText = null;
            go.GetComponent<LocalizeImage>().ForceSprite = null;

            // Upper case and an underscore still select ko-kr, and the components update with no
            // frame run.
            Localize.SetLanguage("KO_KR");
            Assert.Equal("안녕 Tom", go.GetComponent<Text>().text);
            Assert.Equal("ko", go.GetComponent<Image>().sprite.name);
            Assert.Equal("Hangul", go.GetComponent<Text>().font.name);
            // LString formats the current language's text, here the Korean one.
            Assert.Equal("안녕 Ann", new LString("HELLO").ToFormat("Ann"));
            // Calling Initialize(true) again keeps Korean instead of going back to the language
            // set at the start.
            Localize.Initialize(true);
            Assert.Equal("안녕 {0}", Localize.Get<string>("HELLO").value);
            // GetFont(false) gives the normal font.
            Assert.Equal("Hangul", Localize.GetFont(false).name);

            // Restores English for the tests that follow.
            Localize.SetLanguage("en-us");
            Object.Destroy(go);
            EngineHost.Frame();
        }
    }
}
