// Stand-in for Unity's Addressables: every asset file in the host's content folders is an address; nothing is downloaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public enum MergeMode
        {
            None = 0,
            UseFirst = 0,
            Union = 1,
            Intersection = 2
        }

        sealed class Location : IResourceLocation
        {
            public string PrimaryKey { get; set; }
            public override string ToString() => PrimaryKey;
        }

        sealed class Locator : IResourceLocator
        {
            public IEnumerable<object> Keys { get; set; }
        }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
            => Operation<IResourceLocator>.Start(() => new Locator { Keys = EngineHost.AssetFiles().Select(a => (object)a.address).ToList() });

        /// <summary>A catalog is a file listing one address a line.</summary>
        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath)
            => Operation<IResourceLocator>.Start(() => new Locator { Keys = File.ReadAllLines(new Uri(catalogPath).LocalPath).Where(l => l.Length > 0).ToList() });

        /// <summary>The assets are local: the download completes at once with their sizes.</summary>
        public static AsyncOperationHandle<long> DownloadDependenciesAsync(IEnumerable keys, MergeMode mode, bool autoReleaseHandle = false)
        {
            // The mode is ignored and keys match whole addresses only, so a label is not widened
            // to its assets the way LoadResourceLocationsAsync widens it; Unity resolves labels
            // and combines the keys' assets by the mode. autoReleaseHandle is ignored too.
            var wanted = new HashSet<string>(keys.Cast<object>().Select(k => k.ToString()));
            long size = EngineHost.AssetFiles().Where(a => wanted.Contains(a.address)).Sum(a => new FileInfo(a.file).Length);
            return Operation<long>.Start(() => size, size);
        }

        /// <summary>The locations under a label: the assets named after it, or in a folder named after it.</summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
            => Operation<IList<IResourceLocation>>.Start(() => EngineHost.AssetFiles()
                .Where(a => a.address == key.ToString() || a.address.Split('/').Contains(key.ToString()))
                .Select(a => (IResourceLocation)new Location { PrimaryKey = a.address }).ToList());

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var address = key is IResourceLocation location ? location.PrimaryKey : key is AssetReference reference ? reference.RuntimeKey.ToString() : key?.ToString();
            return Operation<TObject>.Start(() =>
            {
                var asset = EngineHost.LoadAsset(address, typeof(TObject)) ?? throw new InvalidKeyException(address, typeof(TObject));
                if (asset is TObject found) return found;
                if (asset is GameObject go && go.GetComponent<TObject>() is TObject component) return component;
                throw new InvalidKeyException(address, typeof(TObject));
            });
        }

        /// <summary>Each load reads its file and holds nothing, so there is nothing to free.</summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { }

        /// <summary>Nothing is cached from a server, so there is nothing to clear.</summary>
        public static void ClearDependencyCacheAsync(object key) { }
    }

    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type) : base($"No Location found for Key={key}, Type={type}") { }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }

        public string AssetGUID => m_AssetGUID;
        public object RuntimeKey => m_AssetGUID;
        /// <summary>
        /// True as soon as a GUID is set, whereas Unity's IsValid reports whether the reference's
        /// own load handle is valid and leaves the GUID check to RuntimeKeyIsValid.
        /// </summary>
        public bool IsValid() => !string.IsNullOrEmpty(m_AssetGUID);
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceTexture : AssetReferenceT<Texture>
    {
        public AssetReferenceTexture(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceTexture2D : AssetReferenceT<Texture2D>
    {
        public AssetReferenceTexture2D(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }

        /// <summary>Loads the prefab and places a copy under the parent at the world pose.</summary>
        public AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
            => Operation<GameObject>.Start(() =>
            {
                var prefab = (GameObject)EngineHost.LoadAsset(RuntimeKey.ToString(), typeof(GameObject)) ?? throw new InvalidKeyException(RuntimeKey, typeof(GameObject));
                var copy = Object.Instantiate(prefab, parent, false);
                copy.transform.SetPositionAndRotation(position, rotation);
                return copy;
            });
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        IEnumerable<object> Keys { get; }
    }
}
