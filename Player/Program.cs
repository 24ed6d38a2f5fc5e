using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel.Player
{
    /// <summary>
    /// Does what Unity does at start: runs the program's load-time methods, builds the boot scene, runs the frame
    /// loop, prints what is on screen when it changes and takes typed input:
    ///   tap &lt;name|#id&gt;         tap an object (by name) or an element (by id)
    ///   touch &lt;x&gt; &lt;y&gt; [...]     tap the world at a screen point, or drag through the points
    ///   type &lt;name|#id&gt; &lt;text&gt;  type into a field
    ///   drag &lt;name|#id&gt; &lt;dx&gt; &lt;dy&gt;  drag (a scroll view) by so many pixels
    ///   finger &lt;n&gt; &lt;name|#id&gt; &lt;x&gt; &lt;y&gt;  put finger n down on the object at the screen point, or move it there; finger &lt;n&gt; up
    ///   key &lt;KeyCode&gt;          press a key (Escape is back)
    ///   shake                  shake the device
    ///   wait &lt;frames&gt;          let frames pass before the next command
    ///   quit
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = Settings.Parse(args);
            var commands = new BlockingCollection<string>();
            new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Add(line); commands.Add("quit"); }) { IsBackground = true }.Start();

            EngineHost.audioPlayed += (source, clip) => Console.WriteLine($"--- sound --- {clip?.name} ({source.name})");
            Scene.Start(settings);
            string shown = null;
            int waitUntil = 0;
            while (Application.isPlaying)
            {
                var started = DateTime.UtcNow;
                EngineHost.Frame();
                var screen = Screen();
                if (screen != shown) Console.WriteLine("--- screen ---\n" + (shown = screen));
                if (Time.frameCount >= waitUntil && commands.TryTake(out var command))
                {
                    var result = Commands.Run(command, ref waitUntil);
                    if (result != null) Console.WriteLine(result);
                }
                var spare = EngineHost.frameStep - (DateTime.UtcNow - started).TotalSeconds;
                if (spare > 0) Thread.Sleep(TimeSpan.FromSeconds(spare));
            }
            return 0;
        }

        /// <summary>The texts of the active objects, in the order of the scene's tree, the sizes of the images shown (once each), then where the room's avatars and furniture stand (world units, whole).</summary>
        public static string Screen()
        {
            var lines = new List<string>();
            var images = new List<string>();
            foreach (var root in EngineHost.Roots())
            {
                foreach (var text in root.GetComponentsInChildren<Text>())
                    if (!string.IsNullOrWhiteSpace(text.text)) lines.Add($"[{text.name}] {text.text}");
                foreach (var image in root.GetComponentsInChildren<RawImage>())
                    if (image.texture != null) images.Add($"[{image.name}] image {image.texture.width}x{image.texture.height}");
            }
            foreach (var root in EngineHost.Roots())
                foreach (var item in root.GetComponentsInChildren<ItemBehaviour>())
                    if (item.item is AvatarInstance || item.item is FurnitureInstance)
                        images.Add($"<{item.item.Type.Value} {item.item.Name.Value}> at {Vector3Int.RoundToInt(item.transform.position)}");
            return string.Join("\n", lines.Concat(images.Distinct()));
        }
    }
}
