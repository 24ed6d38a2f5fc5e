using ElementManagement;
using LoadingProcess;
using MINEZA;
using System.Collections.Generic;
using UnityEngine;

namespace Seltevel
{
    /// <summary>
    /// The UI's root in the boot scene: the page navigator, router and resources, the title animation and the
    /// parameters every page falls back on. It routes "/" to the page the user's state implies and hands the
    /// elements' hrefs to the navigator.
    /// </summary>
    public class UIManager : SingletonBehaviour<UIManager>, ISingletonFindOpt
    {
        const string TAG = nameof(UIManager);

        public PageNavigator navigator;
        public PageRouter router;
        public PageResources resources = new PageResources();
        public GameObject startAnimation;
        public Dictionary<string, string> GlobalProperty = new Dictionary<string, string>();

        LoadingHandle loading;

        protected override void Awake()
        {
            base.Awake();
            router.OnRouteMapper += RouteRoot;
            Element.onNavigate = uri => navigator.Go(uri);
        }

        protected override void OnDestroy()
        {
            router.OnRouteMapper -= RouteRoot;
            base.OnDestroy();
        }

        /// <summary>
        /// "/" is the title while nobody is signed in, the world once a user is active, and the welcome (which leads
        /// to the avatar maker) for a signed-in account with no active user yet. An account just signed in is taken first.
        /// </summary>
        PageUri RouteRoot(PageUri uri)
        {
            if (uri.Path != "/") return uri;
            var app = RApp.DefaultInstance;
            if (app != null && app.IsAuthenticated && UserManager.main.MasterUser?.Id != app.User.CurrentUser.Id)
                UserManager.main.TakeSignedInUser(); // a sign-in not handed on yet
            var page = app == null || !app.IsAuthenticated ? "/Pages/Auth/Title"
                : UserManager.main.ActiveUser != null ? "/Pages/InGame"
                : "/Pages/Auth/Welcome";
            SLog.Debug(TAG, $"Route / to {page}");
            return uri.ToChangePath(page);
        }

        /// <summary>Shows the in-game loading page while the room loads.</summary>
        public void BeginLoading()
        {
            if (loading == null) loading = LoadingProcessSystem.Take(LoadingType.UI, this, nameof(BeginLoading));
            navigator.Go("/Pages/InGame/Loading", EPageNavigationFlags.Top).ContinueLogException();
        }

        /// <summary>The room has loaded: the loading page leaves by itself once it sees so.</summary>
        public void EndLoading()
        {
            loading?.Dispose();
            loading = null;
        }

        public void WarningMessage(string message)
        {
            SLog.Warn(TAG, message);
            UIMessageBox.Alert("Warning", message);
        }
    }
}
