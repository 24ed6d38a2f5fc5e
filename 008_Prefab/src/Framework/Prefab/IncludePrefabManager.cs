/*
 * Loads prefabs for IncludePrefab components and keeps one cache entry per source and path, so
 * repeated requests share a single load. Resources loads run at once and call back before
 * LoadAsync returns. Addressables loads are asynchronous: a request made while a load is pending
 * only joins that entry's callback list, and every listed requester is called on completion.
 * Entries whose load failed, or whose stored prefab is gone, are reset and loaded again on the
 * next request.
 */
using AlvoVel;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Seltevel
{
    public class IncludePrefabManager : Singleton<IncludePrefabManager>
    {
        private const string TAG = "IncludePrefab";

        /// <summary>
        /// Indexed by the source enum's integer value, and each dictionary maps a path or key to
        /// its entry.
        /// </summary>
        private List<Dictionary<string, LoadAsset>> loaded = new List<Dictionary<string, LoadAsset>>();

        public void LoadAsync(IncludePrefabSource source, string path, IncludePrefab callback)
        {
            LoadAsset asset;
            var dict = GetDict(source);

            // 如果已缓存
            if (dict.TryGetValue(path, out asset) && !asset.isFailed)
            {
                // An entry that is loaded but has a null or destroyed asset falls through to a
                // fresh load.
                lock (asset)
                {
                    if (asset.isLoaded)
                    {
                        if (asset.asset)
                        {
                            callback.OnLoadCallback(asset.asset);
                            return;
                        }
                    }
                    else
                    {
                        // 如果正在加载中
                        asset.callbacks.AddIfHaveNot(callback);
                        return;
                    }
                }
            }

            // A failed or stale entry found above is reused and reset instead of being replaced.
            if (asset == null)
            {
                dict[path] = asset = new LoadAsset();
            }
            asset.asset = null;
            asset.isLoaded = false;
            asset.isFailed = false;

            switch (source)
            {
                case IncludePrefabSource.Resources:

                    // A missing Resources asset is stored as loaded with a null asset, so the
                    // requester gets null and the next request tries again.
                    var prefab = Resources.Load<GameObject>(path);
                    asset.asset = prefab;
                    asset.isLoaded = true;
                    callback.OnLoadCallback(prefab);

                    break;
                case IncludePrefabSource.Addressables:

                    // The requester that starts the load is the first entry of a new pending list.
                    asset.callbacks = new List<IncludePrefab>() { callback };
                    Debug.Log("Request");
                    Addressables.LoadAssetAsync<GameObject>(path).Completed += result =>
                    {
                        Debug.Log("Callback " + result.Status);

                        if (result.Status == AsyncOperationStatus.Succeeded)
                        {
                            asset.asset = result.Result;
                            asset.isLoaded = true;
                            foreach (var item in asset.callbacks)
                            {
                                // Requesters destroyed while the load ran are skipped.
                                if (item)
                                {
                                    item.OnLoadCallback(result.Result);
                                }
                            }
                            asset.callbacks.Clear();
                        }
                        else
                        {
                            // Marking the entry failed makes the next LoadAsync reload it instead
                            // of queuing another requester.
                            asset.isFailed = true;
                            if (result.OperationException != null)
                            {
                                Debug.LogException(result.OperationException);
                            }
                            else
                            {
                                Debug.LogError("Unkown load error " + path);
                            }
                            foreach (var item in asset.callbacks)
                            {
                                if (item)
                                {
                                    item.OnLoadCallback(null);
                                }
                            }
                        }
                    };

                    break;
            }
        }

        /// <summary>
        /// Looks up the dictionary for a source by its enum integer and creates and stores an empty
        /// one when none is returned.
        /// </summary>
        private Dictionary<string, LoadAsset> GetDict(IncludePrefabSource source)
        {
            var dict = loaded.TryGet((int)source);
            if (dict == null)
            {
                loaded.Put((int)source, dict = new Dictionary<string, LoadAsset>());
            }
            return dict;
        }

        /// <summary>
        /// Cache state for one path: isLoaded is set when a load finishes, isFailed only after a
        /// failed Addressables load, and callbacks holds the requesters still waiting.
        /// </summary>
        private class LoadAsset
        {
            public GameObject asset;
            public bool isLoaded;
            public bool isFailed;
            public List<IncludePrefab> callbacks;
        }
    }
}
