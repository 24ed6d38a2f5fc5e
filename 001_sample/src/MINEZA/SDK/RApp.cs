using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MINEZA.NetworkDriver.HTTP;
using MINEZA.Utils;

namespace MINEZA
{
    /// <summary>
    /// MINEZA 앱 / One app on one MINEZA server, with its own storage key (several accounts can run in one process):
    /// its cookie session, its controllers and the app's properties.
    /// </summary>
    public class RApp : IDisposable
    {
        /// <summary>
        /// 앱 속성 / The app's properties, as strings.
        /// </summary>
        public class AppPropertyDictionary : PropertyDictionary<string>
        {
            public string GetString(string key) => this[key];
        }

        public static RApp DefaultInstance { get; private set; }
        public static bool InitializedDefault { get; private set; }

        readonly List<BaseController> m_Controllers;
        bool m_SessionStarted;

        public Uri Host { get; }
        public string AppId { get; }
        public string AppVersion { get; }
        public string Key { get; }
        public MinezaHttpClient Client { get; }

        public RUserController User { get; }
        public RPropertyController UserProperty { get; }
        public RDocumentController Document { get; }
        public RRelationController Relation { get; }
        public RItemController Item { get; }
        public RGameController Game { get; }
        public RSessionController Session { get; }

        public AppPropertyDictionary AppProperties { get; } = new AppPropertyDictionary();

        public bool IsAuthenticated => User.IsAuthenticated;
        public bool IsDisposed { get; private set; }

        public RApp(Uri host, string appId, string appVersion, string key)
        {
            Host = host.AbsoluteUri.EndsWith("/") ? host : new Uri(host.AbsoluteUri + "/");
            AppId = appId;
            AppVersion = appVersion;
            Key = key ?? "";
            Client = new MinezaHttpClient(Host, Key + ".cookie");
            m_Controllers = new List<BaseController>
            {
                (User = new RUserController(this)),
                (UserProperty = new RPropertyController(this)),
                (Relation = new RRelationController(this)),
                (Document = new RDocumentController(this)),
                (Item = new RItemController(this)),
                (Game = new RGameController(this)),
                (Session = new RSessionController(this)),
            };
        }

        /// <summary>
        /// 기본 앱을 만들고 초기화합니다 / Makes the process-wide app and initialises it; true when it could reach the server.
        /// </summary>
        public static async Task<MinezaResponse> InitializeDefaultAsync(Uri host, string appId, string appVersion)
        {
            InitializedDefault = false;
            DefaultInstance?.Dispose();
            DefaultInstance = new RApp(host, appId, appVersion, "default");
            var response = await DefaultInstance.InitAsync();
            InitializedDefault = response;
            return response;
        }

        /// <summary>
        /// 초기화 / Takes the kept session and caches back, reads the app's properties and the signed-in user,
        /// and starts the device session.
        /// </summary>
        public async Task<MinezaResponse> InitAsync()
        {
            if (IsDisposed)
                return MinezaResponsePool.Take(ResultStatus.BadRequest, "The app is disposed");

            Client.LoadCookie();
            foreach (var controller in m_Controllers)
                controller.LoadCache();

            var response = await Client.SendAsync(HttpMethod.Get, "App", null);
            if (!response)
                return response;
            foreach (var key in response.RawResult.Keys)
                AppProperties[key] = (string)response.RawResult[key];

            (await User.UpdateAsync()).Dispose();

            if (!m_SessionStarted)
            {
                m_SessionStarted = true;
                _ = Session.Run();
            }
            return response;
        }

        /// <summary>
        /// 전체 갱신 / Refreshes the user, then (when signed in) every other controller; the first failure ends it.
        /// </summary>
        public async Task<MinezaResponse> UpdateAll(bool force = false)
        {
            var response = await User.UpdateAsync(force);
            if (!response || !IsAuthenticated)
                return response;
            foreach (var controller in m_Controllers)
            {
                if (controller == User || controller == Session)
                    continue;
                response.Dispose();
                response = await controller.UpdateAsync(force);
                if (!response)
                    return response;
            }
            return response;
        }

        /// <summary>
        /// 복제 / A new app on the same server and app id with another storage key, carrying this app's session over.
        /// </summary>
        public RApp ToClone(string key)
        {
            var clone = new RApp(Host, AppId, AppVersion, key);
            Client.CopyCookiesTo(clone.Client);
            return clone;
        }

        /// <summary>
        /// Keeps the caches and the session for the next start, stops the device session and closes the connection.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;
            foreach (var controller in m_Controllers)
            {
                controller.SaveCache();
                controller.Dispose();
            }
            Client.SaveCookie();
            IsDisposed = true;
            Client.Dispose();
            if (DefaultInstance == this)
                InitializedDefault = false;
        }
    }
}
