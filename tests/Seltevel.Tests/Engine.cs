using System;
using System.Collections.Generic;
using System.Reflection;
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
            // The collector's port is read from it once it has started, not fixed here.
            Collector = new LogCollector(0);
            // These are set before Boot, so whatever the startup methods log goes to the
            // collector.
            SLogger.networkServerAddress = "127.0.0.1";
            SLogger.networkServerPort = Collector.Port;
            Boot();
        }

        /// <summary>The Player's start: the program's [RuntimeInitializeOnLoadMethod] methods, before and after the scene loads.</summary>
        public static void Boot()
        {
            EngineHost.Boot(Program);
            EngineHost.SceneLoaded(Program);
        }

        public void Dispose()
        {
            // The quit gets a little over a second before the collector closes.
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
            // Sleeping between frames lets real time pass for the network. Time runs out by the
            // wall clock.
            while (!condition() && DateTime.UtcNow < deadline)
            {
                EngineHost.Frame();
                Thread.Sleep(sleepMs);
            }
            // Checked once more, so a condition that turns true at the deadline still counts.
            // Running out of time returns false and does not throw.
            return condition();
        }

        /// <summary>Runs frames (the main thread's continuations) until the task ends, failing the test if it has not in time; rethrows its exception.</summary>
        public static void Wait(Task task, int seconds = 30, string timedOut = "timed out")
        {
            Assert.True(Until(() => task.IsCompleted, seconds), timedOut);
            // GetResult rethrows the task's own exception, not an AggregateException.
            task.GetAwaiter().GetResult();
        }

        public static T Wait<T>(Task<T> task)
        {
            Wait((Task)task);
            return task.Result;
        }
    }

    public static class Loopback
    {
        /// <summary>An address on 127.0.0.1 whose port nothing listens on.</summary>
        public static Uri ClosedPort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once, so
            // nothing listens there.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new Uri($"http://127.0.0.1:{port}/");
        }
    }

    /// <summary>A test that makes objects in the scene: the roots it made are destroyed at its end, passed or failed.</summary>
    public abstract class SceneTest : IDisposable
    {
        readonly List<GameObject> made = new List<GameObject>();

        /// <summary>A new object under the parent (or a root, destroyed at the end), at the world position if one is given, then set (in)active, then given the components.</summary>
        protected GameObject Make(string name, Transform parent = null, Vector3? at = null, bool active = true, params Type[] components)
        {
            var go = new GameObject(name);
            // A child is destroyed with its root, so only roots are listed for Dispose.
            if (parent != null) go.transform.SetParent(parent, false);
            else made.Add(go);
            if (at.HasValue) go.transform.position = at.Value;
            // Set before AddComponent: on an inactive object, the new components' Awake and
            // OnEnable wait until it is activated.
            go.SetActive(active);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        public void Dispose()
        {
            foreach (var go in made) UnityEngine.Object.DestroyImmediate(go);
        }

        /// <summary>Sets a field, private ones and those of base classes too, as the editor sets a serialized field.</summary>
        protected static void Set(object target, string field, object value)
        {
            // GetField on a type does not return private fields declared by its base classes, so
            // each base type is searched in turn.
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(field);
        }

        protected static void Near(Vector3 expected, Vector3 actual, float within = 1e-3f) => Assert.True((expected - actual).magnitude < within, $"expected {expected}, got {actual}");
    }
}

namespace Seltevel.Tests
{
    /// <summary>Asset files for a test, in a content folder of their own (searched first) that the engine reads through the Player's loader.</summary>
    public static class TestContent
    {
        public static string Folder(params (string address, string text)[] files)
        {
            // A new GUID gives each call a folder of its own.
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "seltevel-content", Guid.NewGuid().ToString("N"));
            foreach (var (address, text) in files)
            {
                var file = System.IO.Path.Combine(folder, address);
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
                System.IO.File.WriteAllText(file, text);
            }
            EngineHost.contentFolders.Insert(0, folder); // ahead of the program's own, which a booted scene may have added
            Seltevel.Player.Content.Use();
            return folder;
        }

        /// <summary>A view file: the UTML root around its objects.</summary>
        public static string View(string body) => "<UTML xmlns:data=\"urn:data\">" + body + "</UTML>";
    }
}
