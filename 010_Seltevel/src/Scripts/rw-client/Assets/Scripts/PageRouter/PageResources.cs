/*
 * Loads page prefabs through Addressables and caches their BasePage component, and downloads
 * images over HTTP into sprites. The string overload keys its cache by the given path. The
 * RouteItem overload tries outboundPath first, then the asset reference, caching under the
 * reference's AssetGUID. The pages returned are prefab components rather than instances, and
 * PageRouter instantiates them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement;

namespace Seltevel
{
    public class PageResources
    {
        const string TAG = "PageResources";
        /// <summary>
        /// Keys are either a page path exactly as passed in, including any leading slash, or an
        /// AssetReference GUID.
        /// </summary>
        Dictionary<string, BasePage> cachedPageModels = new Dictionary<string, BasePage>();
        Dictionary<string, Sprite> cachedSpriteDatas = new Dictionary<string, Sprite>();

        public async Task<BasePage> LoadPageAsync(string path)
        {
            if (!this.cachedPageModels.TryGetValue(path, out var pageModel))
            {
                if(!RwTask.IsMainThread)
                {
                    await RwTask.YieldMainThread();
                }

                // The leading slash is stripped only for the Addressables key. For example,
                // "/Pages/Home" loads "Pages/Home" but is cached under "/Pages/Home".
                var prefab = await Addressables.LoadAssetAsync<GameObject>(path[0]=='/'?path.Substring(1):path).GetOrThrow();

                this.cachedPageModels[path] = pageModel = prefab.GetComponent<BasePage>();
            }

            return pageModel;
        }

        public async Task<BasePage> LoadPageAsync(PageRouter.RouteItem route)
        {
            BasePage page = null;
            // A path that resolves wins over the reference. That page is then also stored under
            // the reference's GUID below.
            if (route.outboundPath.IsExists())
                page = await this.LoadPageAsync(route.outboundPath);

            if (route.outboundRef.IsValid())
            {
                if (page == null && !this.cachedPageModels.TryGetValue(route.outboundRef.AssetGUID, out page))
                {
                    if(!RwTask.IsMainThread)
                    {
                        await RwTask.YieldMainThread();
                    }

                    page = await Addressables.LoadAssetAsync<BasePage>(route.outboundRef).Task;
                }

                this.cachedPageModels[route.outboundRef.AssetGUID] = page;
            }

            // The message names the reference GUID even when only a path was configured.
            if(page == null)
            {
                throw new System.Collections.Generic.KeyNotFoundException("Not found Page "+route.outboundRef.AssetGUID);
            }

            return page;
        }

        /// <summary>
        /// Polls the request once per yield until it finishes. On failure it logs the error and
        /// returns null. On success it wraps the whole texture in a sprite with a centred pivot.
        /// </summary>
        public async Task<Sprite> LoadSpriteAsync(string path)
        {
            if (!this.cachedSpriteDatas.TryGetValue(path, out var loadedSprite))
            {
                if (!RwTask.IsMainThread)
                {
                    await RwTask.YieldMainThread();
                }

                var www = UnityWebRequestTexture.GetTexture(path);
                var op = www.SendWebRequest();

                while(!op.isDone)
                {
                    await Task.Yield();
                }

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Error: " + www.error);
                }
                else
                {
                    Texture2D myTexture = DownloadHandlerTexture.GetContent(www);
                    loadedSprite = Sprite.Create(myTexture, new Rect(0, 0, myTexture.width, myTexture.height), new Vector2(0.5f, 0.5f));
                }
            }

            return loadedSprite;
        }
    }
}
