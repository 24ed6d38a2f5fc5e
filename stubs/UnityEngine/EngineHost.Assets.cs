// Stand-in for Unity's asset database: assets are files in the host's content folders, at the path of their address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Folders holding the assets; an asset's address is its path under one of them, without the extension.</summary>
        public static readonly List<string> contentFolders = new List<string>();
        /// <summary>Set by the host: makes the asset of the type asked for from a file (a view, data, blank art).</summary>
        public static Func<string, Type, Object> assetLoader;

        static readonly Dictionary<(string, Type), Object> s_Assets = new Dictionary<(string, Type), Object>();
        static readonly List<Action> s_Later = new List<Action>();
        static GameObject s_AssetRoot;

        /// <summary>Where loaded prefabs stay: an inactive object, so that they never wake.</summary>
        public static Transform assetRoot
        {
            get
            {
                if (s_AssetRoot == null)
                {
                    s_AssetRoot = new GameObject("Assets");
                    s_AssetRoot.SetActive(false);
                    s_AssetRoot.m_DontDestroyOnLoad = true;
                }
                return s_AssetRoot.transform;
            }
        }

        internal static bool IsAsset(GameObject go) => s_AssetRoot != null && go.transform.IsChildOf(s_AssetRoot.transform);

        /// <summary>Runs the action at the start of the next frame, as Unity completes its asynchronous operations.</summary>
        internal static void Later(Action action) { lock (s_Later) s_Later.Add(action); }

        static void RunLater()
        {
            Action[] actions;
            lock (s_Later) { actions = s_Later.ToArray(); s_Later.Clear(); }
            foreach (var action in actions)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static readonly string[] s_NotAssets = { ".cs", ".meta", ".asmdef" };

        internal static IEnumerable<(string address, string file)> AssetFiles()
        {
            foreach (var folder in contentFolders)
                if (Directory.Exists(folder))
                    foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                        if (!s_NotAssets.Contains(Path.GetExtension(file)))
                            yield return (Path.ChangeExtension(Path.GetRelativePath(folder, file), null).Replace('\\', '/'), file);
        }

        internal static string FindAssetFile(string address) => AssetFiles().FirstOrDefault(a => a.address == address).file;

        /// <summary>The asset at the address, made by the host's loader once and kept.</summary>
        public static Object LoadAsset(string address, Type type)
        {
            var file = address == null ? null : FindAssetFile(address);
            if (file == null || assetLoader == null) return null;
            if (s_Assets.TryGetValue((file, type), out var cached) && cached != null) return cached;
            var asset = assetLoader(file, type);
            if (asset != null) s_Assets[(file, type)] = asset;
            return asset;
        }
    }
}
