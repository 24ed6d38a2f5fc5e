/*
 * Loads a texture from a URL when the path starts with "http" and from Addressables otherwise. It
 * applies the texture as the main texture of a renderer under its parent item's GameObject, found
 * by the Target path. This happens when its own texture finishes loading and its parent already
 * has a GameObject.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using UniRx;
using AlvoVel;
using LoadingProcess;

namespace Seltevel
{
    public class TextureInstance : ItemInstance
    {
        private const string TAG = "TextureInstance";

        public readonly ReactiveProperty<string> Target = new ReactiveProperty<string>("");// 변경 대상

        /// <summary>
        /// Null is allowed here because the base reads BehaviourTypes only when UnityObject is a
        /// GameObject.
        /// </summary>
        public override Type[] BehaviourTypes => null;

        /// <summary>
        /// No clone is made: UnityObject holds the loaded texture itself, so Dispose and path
        /// changes never destroy it.
        /// </summary>
        public override bool IsInstantiateUnityObject => false;


        public override void OnDeserialize(System.IO.BinaryReader s)
        {
            base.OnDeserialize(s);
            // In the full stream Target follows the base header; for nested entries
            // ModelItemInstance sets it directly.
            s.SerializeString(Target);
        }
        protected override async Task OnLoad(string path)
        {
            Texture texture;
            if (path.StartsWith("http"))
            {
                using (LoadingHandle loading = LoadingProcessSystem.Take(LoadingType.Item, this, "OnLoad", path))
                {
                    var op = UnityWebRequestTexture.GetTexture(path);
                    var sending = op.SendWebRequest();
                    // Waits until both the send operation and the request report done, reporting
                    // download progress between yields.
                    while (sending.isDone == false || op.isDone == false)
                    {
                        loading.Process(op.downloadProgress);
                        await Task.Yield();
                    }
                    // A path change during the download discards this result before the error is
                    // even checked.
                    if (AssetPath.Value != path) return;

                    if (!op.error.IsNullOrWhiteSpace())
                    {
                        SLog.Error(TAG, "Not found web '" + AssetPath.Value + "'");
                        return;
                    }

                    texture = DownloadHandlerTexture.GetContent(op);
                }
            }
            else
            {
                using (LoadingHandle loading = LoadingProcessSystem.Take(LoadingType.Item, this, "OnLoad", path))
                {
                    AsyncOperationHandle<Texture2D> op = Addressables.LoadAssetAsync<Texture2D>(path);
                    while (op.Status == AsyncOperationStatus.None)
                    {
                        loading.Process(op.PercentComplete);
                        await Task.Yield();
                    }
                    if (AssetPath.Value != path) return;
                    if (op.Status != AsyncOperationStatus.Succeeded)
                    {
                        SLog.Error(TAG, "Not found addressables '" + path + "'");
                        return;
                    }
                    texture = op.Result;
                }
            }
            // Triggers OnChangedUnityObject, which applies the texture to the parent.
            UnityObject.Value = texture;
        }
        protected override void OnChangedUnityObject(UnityEngine.Object obj)
        {
            base.OnChangedUnityObject(obj);

            ItemInstance parent = Parent.Value as ItemInstance;
            if (parent != null)
            {
                OnChangedParentUnityObject(parent);
            }
        }
        /// <summary>
        /// Finds Target with Transform.Find as a child path under the parent's GameObject, for
        /// example "Body/Mesh". For an instantiated parent, renderer.material gives that renderer
        /// its own material copy; otherwise sharedMaterial changes the material shared by every
        /// user of it. A texture that is not a Texture2D is applied as null.
        /// </summary>
        protected override void OnChangedParentUnityObject(ItemInstance parent)
        {
            if (parent == null ||
                parent.UnityObject.Value is GameObject == false) return;
            GameObject go = parent.UnityObject.Value as GameObject;
            Transform trans = go.transform.Find(Target.Value);
            if (trans != null)
            {
                var renderer = trans.GetComponent<Renderer>();
                if (renderer != null)
                {
                    if (parent.IsInstantiateUnityObject)
                    {
                        renderer.material.mainTexture = UnityObject.Value as Texture2D;
                    }
                    else
                    {
                        renderer.sharedMaterial.mainTexture = UnityObject.Value as Texture2D;
                    }
                }
            }
        }
    }
}
