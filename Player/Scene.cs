using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Seltevel.Player
{
    /// <summary>The host's settings: where the servers' stand-in listens and where the content is.</summary>
    public class Settings
    {
        public string server = "http://127.0.0.1:5080/";
        public string logHost = "127.0.0.1";
        public int logPort = 5100;
        public string root = ".";

        public static Settings Parse(string[] args)
        {
            var settings = new Settings();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--server": settings.server = args[i + 1]; break;
                    case "--log": var parts = args[i + 1].Split(':'); settings.logHost = parts[0]; settings.logPort = int.Parse(parts[1]); break;
                    case "--root": settings.root = args[i + 1]; break;
                    default: throw new ArgumentException($"unknown setting {args[i]}");
                }
            }
            return settings;
        }
    }

    /// <summary>Starts the engine and builds the boot scene as the Unity scene holds it.</summary>
    public static class Scene
    {
        public static void Start(Settings settings)
        {
            SLogger.networkServerAddress = settings.logHost;
            SLogger.networkServerPort = settings.logPort;
            EngineHost.persistentDataPath = Path.Combine(Path.GetTempPath(), "seltevel-player");
            var program = typeof(SLog).Assembly;
            EngineHost.Boot(program);
            Content.Use(ContentFolders(settings.root).ToArray());
            EngineHost.SceneLoaded(program);
        }

        /// <summary>Every part's asset folder: src/Assets/Resources.</summary>
        public static IEnumerable<string> ContentFolders(string root)
        {
            foreach (var part in Directory.GetDirectories(root, "0*"))
            {
                var folder = Path.Combine(part, "src", "Assets", "Resources");
                if (Directory.Exists(folder)) yield return Path.GetFullPath(folder);
            }
        }
    }
}
