/*
 * Registers LitJson importers and exporters so that AssetReferenceGameObject,
 * AssetReferenceTexture and AssetReferenceTexture2D are read from and written as a single JSON
 * string. The registration runs in the static constructor, so Init, though empty, must be called
 * before JsonMapper handles these types.
 */
using System;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// Lets AssetReferences be serialized/deserialized by LitJson's JsonMapper (Unity's JsonUtility not supported)
    /// </summary>
    public static class AddressablesJsonSupporter
    {
        static AddressablesJsonSupporter()
        {
            // Each importer normalizes the incoming string before passing it to the reference's
            // constructor.
            LitJson.JsonMapper.RegisterImporter<string, AssetReferenceGameObject>(guidOrPath => new AssetReferenceGameObject(GetGuidOrPath(guidOrPath)));
            LitJson.JsonMapper.RegisterImporter<string, AssetReferenceTexture>(guidOrPath => new AssetReferenceTexture(GetGuidOrPath(guidOrPath)));
            LitJson.JsonMapper.RegisterImporter<string, AssetReferenceTexture2D>(guidOrPath => new AssetReferenceTexture2D(GetGuidOrPath(guidOrPath)));
            LitJson.JsonMapper.RegisterExporter<AssetReferenceGameObject>(JsonMapperExporter<GameObject>);
            LitJson.JsonMapper.RegisterExporter<AssetReferenceTexture>(JsonMapperExporter<Texture>);
            LitJson.JsonMapper.RegisterExporter<AssetReferenceTexture2D>(JsonMapperExporter<Texture2D>);
            
            Debug.Log("[Addressables] Inited Json Support");
        }
        private static string GetGuidOrPath(string guidOrPath)
        {
            // Null, empty or whitespace-only input becomes "", so "   " yields a reference built
            // from an empty string.
            if (string.IsNullOrWhiteSpace(guidOrPath)) return "";
            return guidOrPath;
        }

        /// <summary>
        /// Writes only AssetGUID, which the matching importer feeds back into the constructor.
        /// </summary>
        public static void JsonMapperExporter<T>(AssetReferenceT<T> obj, LitJson.IJsonWriter writer) where T : UnityEngine.Object
        {
            writer.Write(obj.AssetGUID);
        }
        /// <summary>
        /// Calling this static method triggers the static constructor's registration.
        /// </summary>
        public static void Init() {}
    }
}
