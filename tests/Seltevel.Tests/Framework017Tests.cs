/*
 * Tests SImageDownloadBehaviour and SImageDownloadManager against a local ImageServer. Each test
 * gets its own fresh temporary cache folder and collects every warning and error Unity logs.
 * Download starts a download onto an inactive object's graphic, activates the object, then runs
 * frames until the callback fires. Dispose unhooks the log, destroys the manager so the next test
 * starts with an empty memory cache, and stops the server. The last test runs the Player app as a
 * child process and reads its console output instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using AlvoVel;
using Seltevel.Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Seltevel.Tests.Frames;

namespace Seltevel.Tests
{
    /// <summary>017: images downloaded onto UI through SImageDownloadManager's memory and disk caches, from the image server stand-in.</summary>
    [Collection("Engine")]
    public class Framework017Tests : SceneTest, IDisposable
    {
        readonly ImageServer server = new ImageServer(0);
        readonly List<string> errors = new List<string>();
        readonly Application.LogCallback onLog;

        public Framework017Tests()
        {
            // A new folder for each test, so files cached on disk by earlier tests cannot answer
            // these downloads.
            EngineHost.temporaryCachePath = Path.Combine(Path.GetTempPath(), "seltevel-cache", Guid.NewGuid().ToString("N"));
            // Every log type except a plain Log counts as an error.
            onLog = (message, trace, type) => { if (type != LogType.Log) errors.Add(message); };
            Application.logMessageReceived += onLog;
        }

        /// <summary>
        /// The class lists IDisposable itself, so xUnit's call lands here, and this method then
        /// runs the base class's Dispose last.
        /// </summary>
        public new void Dispose()
        {
            Application.logMessageReceived -= onLog;
            if (SImageDownloadManager.main) UnityEngine.Object.DestroyImmediate(SImageDownloadManager.main.gameObject);
            server.Dispose();
            base.Dispose();
        }

        string Url(string file) => server.Address + file;

        /// <summary>Downloads onto the object's graphic (activated after, as the tester does) and runs frames until the answer.</summary>
        void Download(GameObject go, string url)
        {
            bool done = false;
            SImageDownloadBehaviour.Download(go, url, callback: _ => done = true);
            go.SetActive(true);
            Assert.True(Until(() => done));
        }

        [Fact]
        public void Images_DownloadOntoRawImageAndImage_AreCachedOnDisk_FreedFromMemoryAfterTheirTime_AndLoadAgainFromDisk()
        {
            var raw = Make("Raw", active: false, components: new[] { typeof(RawImage) });
            Download(raw, Url("blue.png"));
            var texture = raw.GetComponent<RawImage>().texture;
            Assert.Equal((48, 48), (texture.width, texture.height));
            var icon = Make("Icon", active: false, components: new[] { typeof(Image) });
            Download(icon, Url("green.png"));
            var sprite = icon.GetComponent<Image>().sprite;
            Assert.Equal((32, 24), (sprite.texture.width, sprite.texture.height));
            // The disk cache names each file by the SHA-256 of its URL, inside "cacheImages".
            Assert.True(File.Exists(Path.Combine(Application.temporaryCachePath, "cacheImages", SimpleEncryption.Sha256(Url("blue.png")))));

            // With a lifetime of 1 and its object inactive, the texture survives 30 frames but is
            // destroyed within 40 more. Unity's bool conversion of a destroyed object is false.
            SImageDownloadManager.main.destroyUnusedTime = 1;
            raw.SetActive(false);
            EngineHost.Frames(30);
            Assert.True(texture);
            EngineHost.Frames(40);
            Assert.False(texture);

            // With the server stopped, the third download can only come from the disk cache, and
            // it must raise no warning.
            server.Dispose();
            var again = Make("Again", active: false, components: new[] { typeof(RawImage) });
            Download(again, Url("blue.png"));
            Assert.Equal(48, again.GetComponent<RawImage>().texture.width);
            Assert.Empty(errors);
        }

        [Fact]
        public void AMissingImage_IsAnsweredWithTheErrorImage_AlsoOnAnObjectAlreadyActive()
        {
            var placeholder = new Texture2D(2, 2) { name = "placeholder" };
            var raw = Make("Raw", active: false, components: new[] { typeof(RawImage) });
            raw.GetComponent<RawImage>().texture = placeholder;
            Download(raw, Url("none.png"));
            // A missing image leaves the graphic's existing texture in place.
            Assert.Same(placeholder, raw.GetComponent<RawImage>().texture);

            var sprite = Sprite.Create(placeholder, new Rect(0, 0, 2, 2), Vector2.zero);
            // This object is active before the download starts.
            var icon = Make("Icon", components: new[] { typeof(Image) }); // as 013's sample downloads onto its rows
            icon.GetComponent<Image>().sprite = sprite;
            Download(icon, Url("none.png"));
            Assert.Same(sprite, icon.GetComponent<Image>().sprite);
            Assert.Equal(4, errors.Count); // the manager's and the behaviour's, for each: no exception
            Assert.All(errors, e => Assert.Contains("NotFound", e));
        }

        [Fact]
        public void ASecondPath_AskedWhileTheFirstLoads_IsTheOneShownAndReported()
        {
            var raw = Make("Raw", components: new[] { typeof(RawImage) });
            // Both downloads target the same object. Only the second, green image (32 wide) may
            // end up shown and reported. The direct manager request for blue is awaited too, so
            // both downloads have finished.
            SImageDownloadBehaviour.Download(raw, Url("blue.png"));
            Texture reported = null;
            bool blue = false;
            SImageDownloadBehaviour.Download(raw, Url("green.png"), callback: _ => reported = raw.GetComponent<RawImage>().texture);
            SImageDownloadManager.main.DownloadImage(Url("blue.png"), _ => blue = true);
            Assert.True(Until(() => reported != null && blue));
            Assert.Equal(32, reported.width);
            Assert.Same(reported, raw.GetComponent<RawImage>().texture);
        }

        [Fact]
        public void Scene_ThePlayersImagesCommandShowsTheServersImages()
        {
            // Walks up to the folder holding Seltevel.sln, as in the contents tests.
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Seltevel.sln"))) root = Path.GetDirectoryName(root);
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = root, RedirectStandardInput = true, RedirectStandardOutput = true };
            // Runs Player.dll on the "images" scene against this server and sends its log to
            // SLogger's network address and port.
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "--scene", "images", "--images", server.Address.ToString(), "--log", $"{SLogger.networkServerAddress}:{SLogger.networkServerPort}" }) start.ArgumentList.Add(arg);
            var shown = new ConcurrentDictionary<string, string>();
            var problems = new ConcurrentQueue<string>();
            using var player = Process.Start(start); // as `dotnet run --project Player -- --scene images` from the repo, its root the default, logging to the tests' collector
            player.OutputDataReceived += (_, e) =>
            {
                // Records each output line that ends in "] image WxH" under its size, so a
                // repeated size keeps only the latest line.
                var image = Regex.Match(e.Data ?? "", @"\] image (\d+x\d+)$");
                if (image.Success) shown[image.Groups[1].Value] = e.Data;
                if (Regex.IsMatch(e.Data ?? "", "^(Warning|Error|Exception): ")) problems.Enqueue(e.Data);
            };
            player.BeginOutputReadLine();
            // Waits up to 30 s for three sizes or for the process to exit. Then it sends "quit" on
            // stdin and requires the exit within 10 s.
            SpinWait.SpinUntil(() => shown.Count == 3 || player.HasExited, 30000);
            player.StandardInput.WriteLine("quit");
            Assert.True(player.WaitForExit(10000));
            Assert.Equal(new[] { "16x16", "32x24", "48x48" }, shown.Keys.OrderBy(s => s));
            Assert.Empty(problems);
        }
    }
}
