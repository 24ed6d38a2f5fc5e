/*
 * Builds the "scroll" sample scene the way the Player builds it and checks the adaptive list laid
 * over its ScrollRect. The constructor finds the repository root, points Content at the 013
 * sample's Resources folder and builds the scene. It keeps the ScrollRect and its
 * AdaptiveMappingDataProvider for the tests, and Dispose destroys every built root. Rows reads
 * each active view's Loaded/Index text, sorts the numbers and appends the content's child count.
 * That lets a test check both which rows are shown and how many view objects exist. Tests advance
 * frames and drag the viewport through EngineHost.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>013: the sample scene as the Player builds it (--scene scroll): the adaptive list over a ScrollRect.</summary>
    [Collection("Engine")]
    public class Scroll013Tests : IDisposable
    {
        readonly GameObject[] roots;
        readonly ScrollRect scroll;
        readonly AdaptiveMappingDataProvider provider;

        public Scroll013Tests()
        {
            var settings = new Seltevel.Player.Settings { root = AppContext.BaseDirectory };
            while (!File.Exists(Path.Combine(settings.root, "Seltevel.sln"))) settings.root = Path.GetDirectoryName(settings.root);
            // Content is set to the sample's Resources folder before Build runs, so the scene is
            // built against that folder.
            Seltevel.Player.Content.Use(Path.GetFullPath(Path.Combine(settings.root, "013_ScrollAdaptive", "src", "Assets", "Resources")));
            roots = Seltevel.Player.Samples.Build("scroll", settings);
            // The ScrollRect is looked up under the first root; the provider is expected on the
            // same GameObject as the ScrollRect.
            scroll = roots[0].GetComponentInChildren<ScrollRect>();
            provider = scroll.GetComponent<AdaptiveMappingDataProvider>();
        }

        public void Dispose()
        {
            // DestroyImmediate removes the objects at once rather than at the end of a frame, so
            // the next test in the Engine collection starts without this scene.
            foreach (var root in roots) UnityEngine.Object.DestroyImmediate(root);
        }

        /// <summary>The rows shown, by the Index text of the active views, and the number of views made.</summary>
        string Rows() => string.Join(",", scroll.content.GetComponentsInChildren<AdaptiveScrollView>().Select(v => int.Parse(v.transform.Find("Loaded/Index").GetComponent<Text>().text)).OrderBy(i => i))
            + " of " + scroll.content.childCount;

        [Fact]
        public void OnlyTheVisibleRowsAreMade_AndTheyAreReusedAsTheContentScrolls()
        {
            // Two frames let the list lay itself out before anything is read.
            EngineHost.Frames(2);
            Assert.Equal(100000, provider.Count);
            Assert.Equal("1,2,3,4 of 4", Rows()); // a 600 px view over rows of 140 + 10 px
            // Every one of the 100000 rows counts at 150 px (140 + 10) plus 20 px more, so the
            // content has its full height although only a few views exist.
            Assert.Equal(100000 * 150f + 20f, scroll.content.sizeDelta.y);
            Assert.Equal("Subject 1", scroll.content.GetChild(0).Find("Loaded/Subject").GetComponent<Text>().text);

            // Worked: 320 px / 150 px per row ≈ 2.1 rows, so rows 1 and 2 leave and rows 3 to 7
            // cover the 600 px view. Only one view is added, because views leaving the top are
            // reused.
            Assert.True(EngineHost.Drag(scroll.viewport.gameObject, new Vector2(0f, 320f)));
            EngineHost.Frame();
            Assert.Equal("3,4,5,6,7 of 5", Rows());
            // 3000 px more is 20 rows, so the total is 3320 / 150 ≈ 22.1 rows, the first shown row
            // is 23, and the count of views stays at 5.
            Assert.True(EngineHost.Drag(scroll.viewport.gameObject, new Vector2(0f, 3000f)));
            EngineHost.Frame();
            Assert.Equal("23,24,25,26,27 of 5", Rows());
        }

        [Fact]
        public void ForceAll_MakesEveryRow_AlsoTheRowsAddedLater()
        {
            // appendDummyData is private, so it is reached by reflection; the test sets it to
            // control how many rows appear.
            var rows = typeof(AdaptiveMappingDataProvider).GetField("appendDummyData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // forceAll is set before the first frame so the list is built with it on.
            scroll.GetComponent<AdaptiveScrollList>().forceAll = true;
            rows.SetValue(provider, 3);
            EngineHost.Frames(2);
            Assert.Equal("1,2,3 of 3", Rows());
            rows.SetValue(provider, 6); // a 600 px view shows four of them
            EngineHost.Frame();
            // All six rows get views, although only four fit, because forceAll also covers rows
            // appended after the first build.
            Assert.Equal("1,2,3,4,5,6 of 6", Rows());
            Assert.Equal(6 * 150f + 20f, scroll.content.sizeDelta.y);
        }

        [Fact]
        public void ARowWhoseDataLoads_ShowsItsLoadingViewUntilLoaded()
        {
            EngineHost.Frames(2);
            // Items[5] is the sixth row, whose Index text reads "6".
            var row = provider.Items[5];
            // The row is marked unloaded before it scrolls into view, so its view is first bound
            // while the data is still loading.
            row.IsLoaded = false;
            // The same 320 px drag as in the first test shows rows 3 to 7, which includes row 6.
            Assert.True(EngineHost.Drag(scroll.viewport.gameObject, new Vector2(0f, 320f)));
            EngineHost.Frame();
            // Single picks the one view bound to this row's data and fails if none or several are
            // bound to it.
            var view = scroll.content.GetComponentsInChildren<AdaptiveScrollView>().Single(v => v.Data == row);
            Assert.True(view.loadingObject.activeSelf);
            Assert.False(view.loadedObject.activeSelf);

            // One frame after the data reports loaded, the view swaps the loading object for the
            // loaded one and fills in its Index and Icon.
            row.IsLoaded = true;
            EngineHost.Frame();
            Assert.False(view.loadingObject.activeSelf);
            Assert.Equal("6", view.transform.Find("Loaded/Index").GetComponent<Text>().text);
            Assert.NotNull(view.transform.Find("Loaded/Icon").GetComponent<Image>().sprite);
        }
    }
}
