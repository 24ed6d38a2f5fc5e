using System;
using System.Threading;
using System.Threading.Tasks;
using Seltevel.Servers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seltevel.Tests
{
    /// <summary>
    /// The engine as the Player starts it: the log collector stand-in on 127.0.0.1, SLogger pointed at it,
    /// and the program's [RuntimeInitializeOnLoadMethod] methods run.
    /// </summary>
    public sealed class EngineFixture : IDisposable
    {
        public static readonly System.Reflection.Assembly Program = typeof(SLog).Assembly;
        public LogCollector Collector { get; }

        public EngineFixture()
        {
            Collector = new LogCollector(0);
            SLogger.networkServerAddress = "127.0.0.1";
            SLogger.networkServerPort = Collector.Port;
            EngineHost.Boot(Program);
            EngineHost.SceneLoaded(Program);
        }

        public void Dispose()
        {
            EngineHost.Quit();
            Thread.Sleep(1100);
            Collector.Dispose();
        }
    }

    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture> { }

    /// <summary>The frame loop run until something is done, sleeping between frames so real time passes for the network.</summary>
    public static class Frames
    {
        /// <summary>Runs frames until the condition holds or the seconds run out; says whether it holds.</summary>
        public static bool Until(Func<bool> condition, int seconds = 20, int sleepMs = 1)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                EngineHost.Frame();
                Thread.Sleep(sleepMs);
            }
            return condition();
        }

        /// <summary>Runs frames (the main thread's continuations) until the task ends, failing the test if it has not in time; rethrows its exception.</summary>
        public static void Wait(Task task, int seconds = 30, string timedOut = "timed out")
        {
            Assert.True(Until(() => task.IsCompleted, seconds), timedOut);
            task.GetAwaiter().GetResult();
        }

        public static T Wait<T>(Task<T> task)
        {
            Wait((Task)task);
            return task.Result;
        }
    }
}

namespace Seltevel.Tests
{
    /// <summary>Asset files for a test, in a content folder of their own that the engine reads through the Player's loader.</summary>
    public static class TestContent
    {
        public static string Folder(params (string address, string text)[] files)
        {
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "seltevel-content", Guid.NewGuid().ToString("N"));
            foreach (var (address, text) in files)
            {
                var file = System.IO.Path.Combine(folder, address);
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
                System.IO.File.WriteAllText(file, text);
            }
            Seltevel.Player.Content.Use(folder);
            return folder;
        }

        /// <summary>A view file: the UTML root around its objects.</summary>
        public static string View(string body) => "<UTML xmlns:data=\"urn:data\">" + body + "</UTML>";
    }
}
