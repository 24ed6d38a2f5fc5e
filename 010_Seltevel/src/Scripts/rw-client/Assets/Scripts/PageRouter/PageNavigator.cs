/*
 * Keeps a stack of live page instances under this object's transform and treats the last entry as
 * the visible page. Go asks the PageRouter for a new instance, trims the stack according to the
 * navigation flags, attaches and shows the new page, and either hides the previous page or blocks
 * its raycasts. Back pops entries and shows the page beneath. Go and Back each wait in
 * WaitForProcessing until the shared isProcessing flag is clear, then set it; Go clears it in its
 * finally block and Back clears it at its end. Listeners receive OnChangingCurrentPage before a
 * swap and OnChangedCurrentPage after it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{
    public class PageNavigator : SMonoBehaviour
    {
        const string TAG = "PageNavigator";

        /// <summary>
        /// Pages in navigation order, with the last element being CurrentPage. A popup sits above
        /// the page it covers, so that page stays in the list.
        /// </summary>
        List<BasePage> history = new List<BasePage>();
        /// <summary>
        /// Set by WaitForProcessing and cleared at the end of Go (in its finally block) and at the
        /// end of Back, so only one of these proceeds past the wait at a time.
        /// </summary>
        bool isProcessing;

        public BasePage CurrentPage
        {
            get
            {
                // An empty history yields null, and every caller in this class checks for null
                // before using the page.
                if(this.history.Count <= 0)
                {
                    return null;
                }

                return this.history[this.history.Count - 1];
            }
        }
        public int HistoryCount => this.history.Count;
        
        PageRouter router;
        public event System.Action<PageNavigator, BasePage, BasePage> OnChangingCurrentPage;
        public event System.Action<PageNavigator, BasePage, BasePage> OnChangedCurrentPage;

        #region Life Cycle
        private void Start()
        {
            // The router is only known after Start, and Go polls until this is non-null, so an
            // earlier Go call waits instead of failing.
            this.router = UIManager.main.router;
        }
        #endregion

        private void Update()
        {
            // Escape is forwarded to the current page's own Back rather than to this navigator,
            // which leaves the choice of action to the page.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                if(this.CurrentPage != null)
                {
                    this.CurrentPage.Back();
                }
            }
        }

        /// <summary>
        /// Returns the new page instance only after OnPreload, OnLoad and OnTransitionStart have
        /// completed. It throws if the router finds no page.
        /// </summary>
        public async Task<BasePage> Go(string uriString, EPageNavigationFlags navigationFlags = EPageNavigationFlags.LockCanvas)
        {
            SLog.Debug(TAG, $"Go('{uriString}')");
            await RwTask.YieldMainThread();
            
            // The root URI always clears history. For example, Go("/") with the default flags
            // becomes LockCanvas | ClearHistory.
            if(uriString == "/")
            {
                navigationFlags |= EPageNavigationFlags.ClearHistory;
            }

            var lockCanvas = navigationFlags.HasFlag(EPageNavigationFlags.LockCanvas);
            {
                // Keeps only the low four bits so the switch below sees just the history mode. A
                // value that still combines several modes after this mask matches no case and
                // leaves history untouched.
                navigationFlags &= (EPageNavigationFlags)0x000F;
                CanvasGroup cg = null;
                // Interaction is only locked when a visible current page exists. Otherwise cg
                // stays null and UnlockCanvas in the finally block does nothing.
                if (lockCanvas && this.CurrentPage != null && this.CurrentPage.isActiveAndEnabled)
                    this.LockCanvas(ref cg);
                try
                {
                    BasePage newPage = null;
                    BasePage befPage = null;
                    var useDeactive = false;
                    using (var loading = LoadingProcess.LoadingProcessSystem.Take(LoadingProcess.LoadingType.Go, this, "Go", uriString))
                    {
                        // Polls every millisecond until Start has assigned the router.
                        while (this.router == null)
                            await Task.Delay(1);

                        await this.WaitForProcessing();

                        var beforePageUri = this.CurrentPage?.Uri;
                        // Built with the current page's URI as its first argument, which is null
                        // when history is empty.
                        var pageUri = new PageUri(beforePageUri, uriString);
                        newPage = await this.router.Route(pageUri);
                        // Route also returns null when it hands an outside host to
                        // Application.OpenURL, so that case ends here with an exception after the
                        // URL has been opened.
                        if (newPage == null)
                            throw new System.Collections.Generic.KeyNotFoundException($"Not found page({uriString})");

                        // Popups on top are discarded before any flag is applied, so ClearBefore
                        // removes the underlying page. For example, [Home, Shop, Popup] with
                        // ClearBefore becomes [Home, Shop], then [Home], and the new page is
                        // appended after that.
                        while (this.history.Count > 0 && this.CurrentPage.IsPopup)
                        {
                            Destroy(this.history[this.history.Count - 1].gameObject);
                            this.history.RemoveAt(this.history.Count - 1);
                        }

                        switch (navigationFlags)
                        {
                            case EPageNavigationFlags.ClearHistory:
                                {
                                    for (int i = this.history.Count - 1; i >= 0; --i)
                                        Destroy(this.history[i].gameObject);
                                    this.history.Clear();
                                }
                                break;
                            case EPageNavigationFlags.ClearBefore:
                                {
                                    if (this.history.Count > 0)
                                    {
                                        Destroy(this.history[this.history.Count - 1].gameObject);
                                        this.history.RemoveAt(this.history.Count - 1);
                                    }

                                }
                                break;
                            // Finds the first entry with the same absolute URL and destroys it
                            // together with everything above it. For example, [A, B, C] going to B
                            // becomes [A], and the new B is then appended.
                            case EPageNavigationFlags.ClearMatchUrl:
                                {
                                    var index = -1;
                                    for (int i = 0, cnt = this.history.Count; i < cnt; ++i)
                                    {
                                        if (this.history[i].Uri.AbsoluteUrl == pageUri.AbsoluteUrl)
                                        {
                                            index = i;
                                            break;
                                        }
                                    }

                                    if (index != -1)
                                    {
                                        for (int i = this.history.Count - 1; i >= index; --i)
                                        {
                                            Destroy(this.history[i].gameObject);
                                            this.history.RemoveAt(i);
                                        }
                                    }
                                }
                                break;
                        }

                        befPage = this.CurrentPage;
                        // The page is parented while inactive, so its OnEnable behaviour waits
                        // until it is activated after OnPreload.
                        newPage.gameObject.SetActive(false);
                        newPage.transform.SetParent(this.transform, false);
                        newPage.Uri = pageUri;
                        newPage.Navigator = this;

                        SLog.Debug(TAG, $"AddHistory('{uriString}')");
                        // Added before OnChangingCurrentPage fires, so that event's third argument
                        // (CurrentPage) is already the new page.
                        this.history.Add(newPage);

                        this.OnChangingCurrentPage?.Invoke(this, befPage, this.CurrentPage);

                        await newPage.OnPreload();

                        if (befPage != null)
                        {
                            // A full page disables the previous page's component now and
                            // deactivates its GameObject only after OnTransitionStart. A popup
                            // leaves the previous page visible but turns off its raycaster, so
                            // clicks reach only the popup.
                            if(newPage.IsPopup == false)
                            {
                                SLog.Debug(TAG, "Deactive beofer page");
                                befPage.enabled = false;
                                useDeactive = true;
                            }
                            else
                            {
                                GraphicRaycaster gr = null;
                                SLog.Debug(TAG, "Lock before page");
                                this.DisallowRaycastCanvas(befPage, ref gr);
                            }
                        }

                        SLog.Debug(TAG, "Active new page");
                        newPage.gameObject.SetActive(true);

                        await newPage.OnLoad();
                        pageUri = null;
                    }
                    // Runs after the loading scope has been disposed.
                    await newPage.OnTransitionStart();

                    if (useDeactive)
                    {
                        // The component is re-enabled after the object is hidden, so it is active
                        // and enabled again when Back reactivates the object.
                        befPage.gameObject.SetActive(false);
                        befPage.enabled = true;
                    }
                    this.OnChangedCurrentPage?.Invoke(this, befPage, this.CurrentPage);
                    SLog.Debug(TAG, $"Process end.");

                    return newPage;
                }
                finally
                {
                    // Also runs on exceptions. It releases the flag, restores the locked canvas
                    // group, and re-enables the raycaster of whichever page is current, which
                    // covers a page locked earlier by a popup.
                    this.isProcessing = false;
                    this.UnlockCanvas(cg);
                    if (this.CurrentPage != null)
                        this.AllowRaycastCanvas(this.CurrentPage);
                }
            }
        }

        [Button("Reload")]
        public void TestReload()
        {
            this.Reload().ContinueLogException();
        }
        /// <summary>
        /// Rebuilds the current page from its original URI with ClearBefore, so the old instance is
        /// destroyed and replaced by a fresh one. With no history it goes to the root.
        /// </summary>
        public async Task Reload()
        {
            if (this.CurrentPage != null)
            {
                await this.Go(this.CurrentPage.Uri.OriginalUriString, EPageNavigationFlags.ClearBefore | EPageNavigationFlags.LockCanvas);
            }
            else
            {
                await this.Go("/", EPageNavigationFlags.LockCanvas);
            }
        }

        /// <summary>
        /// Uses the first Canvas under the current page, including inactive ones. It adds a
        /// CanvasGroup if none exists and hands the group back through ref so the finally block in
        /// Go can re-enable it.
        /// </summary>
        void LockCanvas(ref CanvasGroup cg)
        {
            var cc = this.CurrentPage.GetComponentInChildren<Canvas>(true);
            if (cc != null)
            {
                cg = cc.GetComponentOrAdd<CanvasGroup>();
                if (cg != null)
                    cg.interactable = false;
            }
        }

        /// <summary>
        /// Adds a GraphicRaycaster if the canvas has none and disables it. Re-enabling is left to
        /// AllowRaycastCanvas, which looks the raycaster up again.
        /// </summary>
        void DisallowRaycastCanvas(BasePage befPage, ref GraphicRaycaster raycaster)
        {
            var cc = befPage.GetComponentInChildren<Canvas>(true);
            if (cc != null)
            {
                raycaster = cc.GetComponentOrAdd<GraphicRaycaster>();
                if (raycaster != null)
                    raycaster.enabled = false;
            }
        }

        void UnlockCanvas(CanvasGroup cg)
        {
            if (cg)
                cg.interactable = true;
        }


        /// <summary>
        /// Only enables a raycaster that already exists and never adds one.
        /// </summary>
        void  AllowRaycastCanvas(BasePage backPage)
        {
            var cc = backPage.GetComponentInChildren<Canvas>(true);
            if (cc != null)
            {
                var gr = cc.GetComponent<GraphicRaycaster>();
                if (gr != null)
                    gr.enabled = true;
            }
        }

        /// <summary>
        /// Pops addStep + 1 pages. For example, addStep 1 with history [A, B, C] ends on A. With
        /// fewer than two entries it returns the current page at once, without taking the
        /// processing flag.
        /// </summary>
        public async Task<BasePage> Back(int addStep = 0)
        {
            if(this.history.Count <= 1)
            {
                return this.CurrentPage;
            }

            await this.WaitForProcessing();
            await Task.Yield();

            for (var i = 0; i <= addStep; ++i)
            {
                var befPage = this.CurrentPage;
                // The entry below the top, which becomes current once the top is popped.
                var newPage = this.history.TryGet(this.history.Count - 2);

                this.history.TryPop();

                this.OnChangingCurrentPage?.Invoke(this, befPage, newPage);

                if (befPage != null)
                {
                    befPage.gameObject.SetActive(false);
                }

                if (newPage != null)
                {
                    this.AllowRaycastCanvas(newPage);
                    newPage.gameObject.SetActive(true);
                }

                this.OnChangedCurrentPage?.Invoke(this, befPage, newPage);

                // The old page is destroyed only after OnChangedCurrentPage, so listeners can
                // still read it.
                if (befPage != null)
                    Destroy(befPage.gameObject);
            }

            this.isProcessing = false;

            return this.CurrentPage;
        }

        /// <summary>
        /// The offset is relative to the current page: 0 gives the current page and -1 gives the
        /// page beneath it.
        /// </summary>
        public BasePage GetPage(int changes)
        {
            var index = this.history.Count - 1;
            return this.history.TryGet(index + changes, null);
        }

        public T GetBeforePage<T>() where T : BasePage
        {
            // Starts one below the current page, so the current page is never returned, and the
            // nearest match wins.
            for (var i = this.history.Count - 1 - 1; i >= 0; --i)
            {
                if (this.history[i] is T)
                    return (T)this.history[i];
            }

            return null;
        }

        /// <summary>
        /// Polls every millisecond. The lock makes the check and the set one step, and the method
        /// returns with isProcessing set, so the caller is responsible for clearing it.
        /// </summary>
        async Task WaitForProcessing()
        {
            while(true)
            {
                lock (this)
                {
                    if(this.isProcessing == false)
                    {
                        this.isProcessing = true;
                        break;
                    }
                }

                await Task.Delay(1);
            }
        }
    }
}
