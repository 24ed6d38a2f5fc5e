/*
 * Turns a URI into a fresh page instance. A URI with no host, or with a host listed in appHostUri,
 * passes through each registered mapper in order. It is then looked up in the inspector route
 * table by path, or loaded directly by path, and instantiated into an inactive holder. Its
 * IncludePrefab children are then expanded and it receives the query parameters. Any other host is
 * passed to Application.OpenURL and yields null. The lookup table is rebuilt from routeMap on
 * Awake and on every inspector change.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Seltevel
{
    public class PageRouter : SMonoBehaviour
    {
        const string TAG = "PageRouter";
        /// <summary>
        /// Groups: 2 is the scheme, 3 the host, 4 the path beginning with '/', and 5 the text after
        /// '?'.
        /// </summary>
        private static Regex URI_PARSER = new Regex("^(([a-zA-Z]+):\\/\\/?([^\\/\\s]+)?)?(\\/(?:[^?\\r\\n]+)?)\\??(.+)?$");
        /// <summary>
        /// Matches name=value pairs split on '&amp;', where the value may be empty. For example,
        /// "a=1&amp;b" yields (a, "1") and (b, "").
        /// </summary>
        private static Regex QUERY_PARSER = new Regex("\\s*([^&=\\s]+)(?:\\s*)?=?\\s*([^&\\s]*)\\s*");

        public string[] appHostUri = {"https://cdn.app.example"};
        public PageResources resources;
        public List<RouteItem> routeMap;
        /// <summary>
        /// Handlers are kept in a list so Route can call them in registration order, each one
        /// receiving the previous one's result.
        /// </summary>
        public event System.Func<PageUri, PageUri> OnRouteMapper
        {
            add => this.routeMapper.Add(value);
            remove => this.routeMapper.Remove(value);
        }

        Transform tempSpace = null;
        Dictionary<string, RouteItem> dictRouteMap;
        List<System.Func<PageUri, PageUri>> routeMapper = new List<System.Func<PageUri, PageUri>>();

        public class RouteItem
        {
            public string inboundPath;
            public string outboundPath;
            public AssetReferenceT<BasePage> outboundRef;
        }

        #region Life Cycle
        void Awake()
        {
            // An inactive holder, so instantiated pages do not run Awake or OnEnable until the
            // navigator reparents and activates them.
            var spaceGo = new GameObject("Temp Instantiate Space");
            spaceGo.transform.SetParent(this.transform);
            spaceGo.SetActive(false);

            this.tempSpace = spaceGo.transform;

            this.Mapping();
        }

        private void Start()
        {
            if (this.resources == null)
            {
                this.resources = UIManager.main.resources;
            }
        }
        #endregion

        void OnValidate()
        {
            this.Mapping();
        }

        void Mapping()
        {
            if(this.routeMap != null)
            {
                // Keyed by inboundPath. Route matches this against uri.Path exactly.
                this.dictRouteMap = this.routeMap.ToDictionaryIgnoreNull((v) => v.inboundPath);
            }
            else
            {
                this.dictRouteMap = new Dictionary<string, RouteItem>();
            }
        }

        public Task<BasePage> Route(string uriString)
        {
            return this.Route(new PageUri(uriString));
        }

        public async Task<BasePage> Route(PageUri uri)
        {
            SLog.Debug(TAG, $"Route({uri.AbsoluteUri})");
            // Waits until Start has filled resources from UIManager.
            while(this.resources == null)
            {
                await Task.Delay(1);
            }

            await RwTask.FixMainThread();

            if (uri.Host.IsNullOrWhiteSpace() || this.appHostUri.Contains(uri.HostUrl))
            {
                // Mappers run in registration order, and a null entry is skipped.
                for(int i = 0, cnt = this.routeMapper.Count; i<cnt; ++i)
                {
                    var mapper = this.routeMapper[i];
                    if(mapper!= null)
                    {
                        uri = mapper(uri);
                    }
                }

                BasePage page = null;
                // A path with a route-table entry uses that entry's target. Otherwise the path
                // itself is used as the Addressables key.
                if (this.dictRouteMap.TryGetValue(uri.Path, out var routeItem))
                {
                    SLog.Debug(TAG, "Load from mapping");
                    page = await this.resources.LoadPageAsync(routeItem);
                }
                else
                {
                    SLog.Debug(TAG, "Load from addressable");
                    page = await this.resources.LoadPageAsync(uri.Path);
                }

                if (page == null)
                    throw new System.Collections.Generic.KeyNotFoundException($"Not found page in PageResources. (uri={uri})");

                var pageObject = Instantiate(page.gameObject, this.tempSpace);
                var newPage = pageObject.GetComponent<BasePage>();

                if (newPage == null)
                    throw new System.InvalidCastException($"Not found PageView in loadedPage. (uri={uri})");

                var elemCtx = pageObject.GetComponentInChildren<ElementManagement.ElementContextBehaviour>(true);
                if (elemCtx != null)
                {
                    elemCtx.SetCurrent();
                }

                // Repeats, yielding a frame each pass, and ends only once a pass finds no
                // IncludePrefab under the page, so includes that appear after a load are expanded
                // too.
                while(true)
                {
                    using (var prefabs = pageObject.GetComponentsInChildrenList<IncludePrefab>(true))
                    {
                        if (prefabs.Count == 0)
                            break;

                        foreach (var prefab in prefabs)
                        {
                            prefab.LoadAsset();
                        }
                        await Task.Yield();
                    }
                }

                // Each query pair becomes a page parameter before the navigator calls OnPreload.
                if (uri.HasQuery)
                {
                    foreach (var pair in uri.QueryDict)
                    {
                        newPage.AddParameter(pair.Key, pair.Value);
                    }
                }
                SLog.Debug(TAG, $"RouteOk Page");
                return newPage;
            }
            else
            {
                SLog.Debug(TAG, $"Open url {uri.AbsoluteUri}");
                Application.OpenURL(uri.AbsoluteUri);
                return null;
            }
        }

        /// <summary>
        /// Parses a raw query string with QUERY_PARSER and adds each pair to the page. A blank or
        /// whitespace-only string adds nothing.
        /// </summary>
        public void AddQuery(BasePage newPage, string query)
        {
            if (!string.IsNullOrWhiteSpace(query))
            {
                foreach (Match match in QUERY_PARSER.Matches(query))
                {
                    newPage.AddParameter(match.Groups[1].Value, match.Groups[2].Value);
                }
            }
        }
    }
}
