/*
 * Runs the app's startup sequence and defines the base class for navigable UI pages. Startup
 * reaches a reachable server, checks the version, loads Addressables catalogs and downloads their
 * dependencies, loads localization databases and opens the root page, in that order. Each stage
 * reports its own fraction into one weighted progress bar. BasePage gives each page its element
 * context, its parameter lookup, lifecycle hooks for the navigator, back handling, transition
 * animation waits and PlayerPrefs storage scoped by the page path.
 */
using LoadingProcess;
using MINEZA;
using MINEZA.NetworkDriver.HTTP;
using AlvoVel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.UI;
using UnityEngine.Video;
using static UnityEngine.CullingGroup;
using static UnityEngine.UI.Scrollbar;
using Screen = UnityEngine.Screen;

namespace Seltevel
{
    /// <summary>
    /// int.MinValue makes this Awake run before the Awake of every script with a higher execution
    /// order, so the frame rate, logging, dispatcher and helper setup are in place before other
    /// components start.
    /// </summary>
    [DefaultExecutionOrder(int.MinValue)]
    public class Startup : SMonoBehaviour
    {
        const string TAG = nameof(Startup);
        [Header("Server")]
        public string[] servers;
        public string appId;
        public string appVersion;
        [Header("LoadingUI")]
        public GameObject canvas;
        public Text versionText;
        public Text messageText;
        public UISmoothProgress progressBar;
        public float[] progressRatio;

        [Header("Pages")]
        [SerializeField]
        private bool useTestStartPath;
        [SerializeField]
        private string testStartPath;

        /// <summary>
        /// Holds the latest fraction for each SequenceState and is created on first use in
        /// SetProgress; it is indexed the same way as progressRatio.
        /// </summary>
        float[] progress;
        public string SelectedUri { get; private set; }
        public bool IsInitialized { get; private set; }
        public bool IsConnectedServer { get; private set; }
        public bool IsFinishVideo { get; private set; }
        public event System.Action onFinishVideo;
        SceneInstance loadSceneInstance;

        private void Awake()
        {
            Debug.Log("Awake");
            Application.targetFrameRate = 60;
            Screen.sleepTimeout = 0;
            SLogger.logType = SLogType.Console;

            UniRx.MainThreadDispatcher.Initialize();

            TaskHelper.RwTaskUnity();
            CoroutineHelper.Init();
        }
        private void OnEnable()
        {
            SLog.Debug(TAG, $"{nameof(OnEnable)}()");
            progressBar.Value = 0;
            versionText.text = "v" + appVersion;
            // Process is async void, so OnEnable returns at once and the loading sequence then
            // runs over later frames; each enable starts a new run.
            Process();
        }
        private async void Process()
        {
            try
            {
                await TaskHelper.FixMainThread();

                SLog.Debug(TAG, $"{nameof(Process)}() Begin");

                messageText.text = "Initializing..";
                canvas.SetActive(true);
                IsConnectedServer = false;
                // ProcessConnectServer returns only after a server has accepted initialization, or
                // when an exception escapes it, so none of the later stages start while no server
                // can be reached.
                await ProcessConnectServer();
                if (IsConnectedServer)
                {
                    await ProcessCheckVersion();
                }
                await ProcessAddressable();
                await ProcessLocalize();
                SLog.Debug(TAG, $"{nameof(Process)}() Wait for video end");
                await LoadPage();
                canvas.SetActive(false);
                IsInitialized = true;
                SLog.Debug(TAG, $"{nameof(Process)}() Complete");
            }
            catch (Exception exc)
            {
                SLog.Exception(exc);
            }
        }

        private async Task ProcessConnectServer()
        {
            SLog.Debug(TAG, $"{nameof(Process)}() {nameof(ProcessConnectServer)}()");
            // Each full pass over the server list uses a timeout one second longer than the pass
            // before, so slow servers get more time on later passes.
            int timeOut = 1;
            while (true)
            {
                for (int i = 0; i < servers.Length; i++)
                {
                    messageText.text = string.Format("Connect to server({0})", i);

                    // Progress grows with the index tried: with 4 servers, trying index 1 reports
                    // 0.5 for this stage.
                    SetProgress(SequenceState.ConnectServer, (i + 1f) / servers.Length);
                    string ip = servers[i];
                    if (System.Uri.TryCreate(ip, UriKind.Absolute, out var uri))
                    {
                        SLog.Warn(TAG, "Try connect to " + ip);
                        if (await CanConnect(uri, timeOut))
                        {

                            if (await RApp.InitializeDefaultAsync(uri, appId, appVersion))
                            {
                                SetProgress(SequenceState.ConnectServer, 1);
                                IsConnectedServer = true;
                                // The app data and the users are refreshed only after
                                // InitializeDefaultAsync succeeds, and before the method returns.
                                await RApp.DefaultInstance.UpdateAll(true);
                                await UserManager.main.UpdateUsers();
                                return;
                            }
                            else
                            {
                                SLog.Warn(TAG, "Can't connect to " + ip);
                            }
                        }
                    }
                    else
                    {
                        SLog.Warn(TAG, "Can't parse uri " + ip);
                    }
                }
                timeOut++;
            }
        }

        /// <summary>
        /// Runs DNS resolution and a TCP connect on the thread pool and polls for completion once
        /// per frame. It returns false if the deadline on Time.time passes first, leaving the
        /// background attempt to finish on its own.
        /// </summary>
        private async Task<bool> CanConnect(Uri uri, float timeout = 1)
        {
            async Task<bool> Call()
            {
                try
                {

                    // Only the first IPv4 address is tried; if there is none, the connect fails
                    // and the general catch turns that into false.
                    IPAddress ipAddress = (await Dns.GetHostAddressesAsync(uri.Host)).Where(v => v.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                    await new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp).ConnectAsync(ipAddress, uri.Port);
                    return true;
                }
                catch (SocketException e)
                {
                    // A refused connection is an expected result for a server that is down, so it
                    // returns false without logging an error.
                    if (e.SocketErrorCode == SocketError.ConnectionRefused)
                        return false;
                    SLog.Error(TAG, e);
                    return false;
                }
                catch (Exception e)
                {
                    SLog.Error(TAG, e);
                    return false;
                }
            }
            var tryConnect = Task.Run(Call);
            // Time.time is scaled frame time, so the deadline moves with the game's time scale
            // rather than with wall-clock time.
            var end = Time.time + timeout;
            while (!tryConnect.IsCompleted)
            {
                await Task.Yield();
                if (Time.time > end) return false;
            }
            return tryConnect.Result;
        }

        private async Task ProcessCheckVersion()
        {
            SLog.Debug(TAG, $"{nameof(Process)}() {nameof(ProcessCheckVersion)}()");
            SetProgress(SequenceState.CheckVersion, 0.1f);
            var latestVersion = RApp.DefaultInstance.AppProperties.GetString("Version");
            SLog.Warn(TAG, $"Check version between latest({latestVersion}) and client({appVersion}).");

            SetProgress(SequenceState.CheckVersion, 1);
        }

        /// <summary>
        /// Picks the catalogs from the "addressable" app property when it exists and from the
        /// default Addressables initialization otherwise. It then downloads the dependencies of
        /// every collected key with a union merge. On any failure it shows the error text and never
        /// completes, so Process does not go on to localization.
        /// </summary>
        private async Task ProcessAddressable()
        {
            try
            {
                IEnumerable<object> keys;
                IResourceLocator catalog;
                if (RApp.DefaultInstance.AppProperties.TryGetValue("addressable", out var addressableBag))
                {
                    var addressableBags = LitJson.JsonMapper.ToObject(addressableBag);
                    // Only the entry under the last key of the parsed JSON object is used; it must
                    // contain a "primary" URL and a "secondary" array whose items have a "url".
                    var targetBags = addressableBags[addressableBags.Keys.Last()];
                    // The current local time is appended as a query string, so the catalog URL
                    // changes every second, for example "...?20240101120000".
                    var reloadQuery = "?" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    var primaryOp = Addressables.LoadContentCatalogAsync((string)targetBags["primary"] + reloadQuery);
                    catalog = await primaryOp.GetOrThrow();
                    keys = catalog.Keys;
                    var secondary = targetBags["secondary"];
                    // Secondary catalogs load one after another; the first one that fails throws
                    // its exception, and the keys of the catalogs already loaded are dropped with
                    // it.
                    for (int i = 0; i < secondary.Count; i++)
                    {
                        var secondaryURL = (string)secondary[i]["url"] + reloadQuery;
                        var secondaryOp = Addressables.LoadContentCatalogAsync(secondaryURL);
                        await secondaryOp.Task;
                        if (secondaryOp.Status != AsyncOperationStatus.Succeeded)
                        {
                            throw secondaryOp.OperationException;
                        }
                        keys = keys.Concat(secondaryOp.Result.Keys);
                    }
                }
                else
                {
                    catalog = await Addressables.InitializeAsync().GetOrThrow();
                    keys = catalog.Keys;
                }
                SLog.Debug(TAG, "KeySelects");

                // Download Address
                var downloader = Addressables.DownloadDependenciesAsync(keys, Addressables.MergeMode.Union);
                while (!downloader.IsDone)
                {
                    await Task.Yield();
                    // Status is read after each yielded frame, so both the bar and the byte text
                    // follow the download live.
                    var status = downloader.GetDownloadStatus();
                    SetProgress(SequenceState.Addressables, status.Percent);
                    if (status.TotalBytes > 100) // 100byte 이하의 크기는 표기하지 않음
                        messageText.text = $"Downloads {status.Percent.ToStringPercent100()}% ({status.DownloadedBytes.ToStringReadableBytes()}/{status.TotalBytes.ToStringReadableBytes()})";
                }
                await Task.Yield();
                SetProgress(SequenceState.Addressables, 1);
                messageText.text = "";

                InitItemManager.main.LoadInitItems();
            }
            catch (Exception e)
            {
                await Task.Yield();
                SLog.Exception(TAG, e);
                messageText.text = e.Message;
                // Loops forever in one-second steps, which keeps the error message on screen and
                // the startup sequence halted.
                while (true)
                {
                    await Task.Delay(1000);
                }
            }
        }

        private void ClearCache(string v)
        {
            Caching.ClearAllCachedVersions(v);
            Addressables.ClearDependencyCacheAsync(v);
        }

        /// <summary>
        /// Spends the first 10% of the stage finding the locations labelled "Localize" and splits
        /// the remaining 90% evenly across the databases. With 3 locations split is 0.3, so while
        /// the second database is half loaded the stage reports 0.1 + (1 + 0.5) × 0.3 = 0.55.
        /// </summary>
        private async Task ProcessLocalize()
        {
            SetProgress(SequenceState.Localizing, 0);
            SLog.Info(nameof(ProcessLocalize), $"Initialize");
            Localize.Initialize(true);

            SLog.Info(nameof(ProcessLocalize), $"Download List");
            var op = Addressables.LoadResourceLocationsAsync("Localize");
            while (!op.IsDone)
            {
                SetProgress(SequenceState.Localizing, op.PercentComplete * 0.1f);
                await Task.Yield();
            }
            SLog.Info(nameof(ProcessLocalize), $"Result " + op.Status.ToString());
            if (op.Status == AsyncOperationStatus.Succeeded)
            {
                var split = 0.9f / op.Result.Count;
                int completeCount = 0;
                foreach (var location in op.Result)
                {
                    SLog.Info(nameof(ProcessLocalize), $"Download " + location);
                    var databaseOp = Addressables.LoadAssetAsync<LocalizeDatabaseAsset>(location);
                    while (!databaseOp.IsDone)
                    {
                        SetProgress(SequenceState.Localizing, 0.1f + (completeCount + databaseOp.PercentComplete) * split);
                        await Task.Yield();
                    }
                    // A database that fails to load is only logged; the others are still added,
                    // and the stage still ends at 1.
                    if (databaseOp.Status == AsyncOperationStatus.Succeeded)
                    {
                        SLog.Info(nameof(ProcessLocalize), $"Download : Succeed");
                        Localize.AddDatabase(databaseOp.Result.database);
                    }
                    else
                    {
                        SLog.Warn(nameof(ProcessLocalize), $"Download : Failed");
                    }
                    completeCount++;
                }
            }
            SLog.Info(nameof(ProcessLocalize), $"Done");
            SetProgress(SequenceState.Localizing, 1);
        }

        private async Task LoadPage()
        {
            SLog.Debug(TAG, $"{nameof(Process)}() LoadScene");
            SetProgress(SequenceState.LoadScene, 0);
            string targetUri = "/";

            // The navigator opens the root path "/"; the loading canvas stays visible until this
            // navigation finishes.
            await UIManager.main.navigator.Go(targetUri);

            messageText.text = "";
            SetProgress(SequenceState.LoadScene, 1);
            canvas.SetActive(false);
            SLog.Debug(TAG, $"{nameof(Process)}() Activate Complete");
        }

        /// <summary>
        /// Unity calls this in the editor whenever the inspector values change, so appId and
        /// appVersion are always overwritten with the player settings' identifier and version.
        /// </summary>
        void OnValidate()
        {
            appId = Application.identifier;
            appVersion = Application.version;
        }

        /// <summary>
        /// Combines all stages into one weighted average. With ratios [1,1,4,2,2] (sum 10),
        /// ConnectServer at 1, CheckVersion at 1 and Addressables at 0.5 give (1 + 1 + 2) / 10 =
        /// 0.4. progressRatio needs at least Max entries, and its sum must not be zero.
        /// </summary>
        void SetProgress(SequenceState index, float value)
        {
            if (progress == null) progress = new float[(int)SequenceState.Max];
            progress[(int)index] = value;
            state = index;
            float current = 0;
            float sum = 0;
            for (int i = 0; i < progress.Length; i++)
            {
                // Clamping keeps a stage reporting above 1 or below 0 from pushing the bar past
                // its range.
                current += Mathf.Clamp01(progress[i]) * progressRatio[i];
                sum += progressRatio[i];
            }
            if (progressBar)
            {
                progressBar.Value = current / sum;
            }
        }

        enum SequenceState
        {
            ConnectServer,
            CheckVersion,
            Addressables,
            Localizing,
            LoadScene,
            Max
        }
        SequenceState state;

        /// <summary>
        /// Coroutine that moves the transform linearly from its position at the first step to the
        /// target over duration seconds of scaled time, then snaps it exactly to the target; a
        /// duration of zero or less moves it at once.
        /// </summary>
        public IEnumerator MoveToPosition(Transform transform, Vector3 position, float duration)
        {
            Vector3 currentPos = transform.position;
            float t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                float v = Mathf.Clamp01(t / duration);
                transform.position = Vector3.Lerp(currentPos, position, v);
                yield return null;
            }
            transform.position = position;
        }
    }

    public class BasePage : SMonoBehaviour
    {

        const string TAG = "PageRouter";

        [SerializeField]
        private bool m_IsPopup = false;
        [SerializeField]
        private RadioGroup m_uiLevels;
        [SerializeField]
        private Animator m_Animator;
        public bool IsPopup { get => m_IsPopup; set => m_IsPopup = value; }
        public PageNavigator Navigator { get; internal set; }
        public ElementManagement.ElementContext Context { get; internal set; }
        public ElementManagement.ElementContextBehaviour ContextBehaviour { get; internal set; }

        /// <summary>
        /// Static, so every page shares one set of cookies for the lifetime of the app domain.
        /// </summary>
        static protected Dictionary<string, object> cookies = new Dictionary<string, object>();
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();

        public PageUri Uri { set; get; }
        public ElementManagement.Element Body { get; internal set; }
        public bool isReady { get; private set; }
        public Animator Animator => m_Animator;
        public List<BackButtonBehaviour> backStacks { get; set; }

        /// <summary>
        /// Creates the element context behaviour, the Body element and the back stack only when
        /// missing, so values the navigator assigned before Awake are kept.
        /// </summary>
        protected virtual void Awake()
        {
            Debug.Log($"[Order] Page");
            ContextBehaviour = gameObject.GetComponentOrAdd<ElementManagement.ElementContextBehaviour>();
            if (Context is null)
            {
                Context = ContextBehaviour.Context;
            }
            if (Body == null)
            {
                Body = gameObject.GetComponentOrAdd<ElementManagement.Element>();
            }
            if (backStacks is null)
            {
                backStacks = new List<BackButtonBehaviour>();
            }
        }
        protected virtual void OnEnable()
        {
            if (m_Animator && !m_Animator.enabled)
            {
                m_Animator.enabled = true;
                // Enabling a disabled animator and advancing it by 10000 seconds shows a
                // non-looping state at its final frame straight away.
                m_Animator.Update(10000);
            }
        }
        protected virtual void Start()
        {
            CallReady();
        }
        /// <summary>
        /// Holds a loading token for the whole wait and releases it through using, even when
        /// OnReady throws. It waits at least one frame and then until no scene-instance load is
        /// running. isReady becomes true only if OnReady completes without an exception.
        /// </summary>
        private async void CallReady()
        {
            using var loading = LoadingProcessSystem.Take(LoadingProcess.LoadingType.Auto, this);
            try
            {
                do
                {
                    await Task.Yield();
                }
                while (LoadingProcessSystem.IsLoading(LoadingType.HasSceneInstance));
                await OnReady();
                isReady = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        // Command

        public virtual Task OnPreload()
        {
            // Selects the highest existing UI level child at or below the "ulv" parameter (default
            // "0"). For example, with ulv 3 and children [a, null, c, null, e], index 2 is chosen.
            // A negative ulv, a value that does not parse, or no child found falls back to the
            // highest existing child. ulv is used directly as an index, so it must be below the
            // child count.
            if (m_uiLevels != null)
            {
                if (int.TryParse(GetParameter("ulv", "0"), out var index))
                {
                    var v = -1;
                    for (int i = index; i >= 0; i--)
                    {
                        if (m_uiLevels.Children[i]) { v = i; break; }
                    }
                    if (v != -1)
                    {
                        m_uiLevels.SelectedIndex = v;
                        return Task.CompletedTask;
                    }
                }
                for (int i = m_uiLevels.Children.Count - 1; i >= 0; i--)
                {
                    if (m_uiLevels.Children[i])
                    {
                        m_uiLevels.SelectedIndex = i;
                        break;
                    }
                }
            }
            return Task.CompletedTask;
        }
        public virtual Task OnLoad()
        {
            return Task.CompletedTask;
        }
        /// <summary>
        /// Plays the animator's current state until it ends, until the state changes, or until
        /// normalizedTime drops, which shows that the state looped. The overlay's transition flag
        /// is set for that time and the animator is disabled afterwards.
        /// </summary>
        public virtual async Task OnTransitionStart()
        {
            if (m_Animator != null)
            {
                UILoadingOverlay.main.IsPlayingTransition = true;
                m_Animator.enabled = true;
                // Update(0) applies the animator's starting state so the first state info read
                // below is valid.
                m_Animator.Update(0);
                var state = m_Animator.GetCurrentAnimatorStateInfo(0);
                var current = state;
                var prev = current.normalizedTime;
                while (state.shortNameHash == current.shortNameHash && current.normalizedTime < 1)
                {
                    if (prev > current.normalizedTime) break;
                    prev = current.normalizedTime;
                    await Task.Yield();
                    current = m_Animator.GetCurrentAnimatorStateInfo(0);
                }
                m_Animator.enabled = false;
                UILoadingOverlay.main.IsPlayingTransition = false;
            }
        }

        protected virtual Task OnReady()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores the value and raises OnChangedParameter only when the key is new or the value
        /// differs, so setting the same value again does nothing.
        /// </summary>
        public virtual void AddParameter(string key, string value)
        {
            if (!Parameters.TryGetValue(key, out var psValue) || psValue != value)
            {
                Parameters[key] = value;
                OnChangedParameter(key, value);
            }
        }
        /// <summary>
        /// Looks in this page's parameters first, then in the UI manager's global properties, and
        /// returns defValue only when neither has the key.
        /// </summary>
        public virtual string GetParameter(string key, string defValue)
        {
            if (Parameters.TryGetValue(key, out var psValue))
            {
                return psValue;
            }
            else if (UIManager.main.GlobalProperty.TryGetValue(key, out psValue))
            {
                return psValue;
            }
            return defValue;
        }

        protected virtual void OnChangedParameter(string key, string value)
        {
        }
        // Helper
        protected PList<ElementManagement.Element> Select(string id)
        {
            return Context.Select<ElementManagement.Element>(id, null);
        }
        /// <summary>
        /// If a back-button behaviour is registered, only the last one added handles the back
        /// action and the navigator is not used; otherwise the navigator goes back.
        /// </summary>
        public virtual async Task Back()
        {
            if (backStacks.Count > 0)
            {
                backStacks[backStacks.Count - 1].OnBack();
            }
            else
            {
                await UIManager.main.navigator.Back();
            }
        }
        /// <summary>
        /// Skips the page's back stack and always asks the navigator to go back.
        /// </summary>
        public virtual async Task ForceBack()
        {
            await UIManager.main.navigator.Back();
        }
        public virtual async Task ForceBackStep()
        {
            await UIManager.main.navigator.Back(1);
        }
        public void SetElementAttribute(string queryString, string key, string value)
        {
            Context.Select(queryString).SetAttribute(key, value);
        }
        public string GetElementAttribute(string queryString, string key)
        {
            return Context.Select(queryString).GetAttributeOrNull(key);
        }
        /// <summary>
        /// Page names are resolved under "/Pages/", and the canvas is locked by default during
        /// navigation.
        /// </summary>
        public async Task GoPage(string pageName, EPageNavigationFlags flag = EPageNavigationFlags.LockCanvas)
        {
            await UIManager.main.navigator.Go("/Pages/" + pageName, flag);
        }

        /// <summary>
        /// Prefs keys are scoped by the page path: path "/Pages/Shop" and key "tab" become
        /// "/Pages/Shop?tab". Uri must be set before any of these methods is called. When the key
        /// is missing, the method returns false and the output value is the default.
        /// </summary>
        public bool TryGetPrefsString(string key, out string v)
        {
            key = Uri.Path + "?" + key;
            if (PlayerPrefs.HasKey(key))
            {
                v = PlayerPrefs.GetString(key);
                return true;
            }
            v = default;
            return false;
        }
        public bool TryGetPrefsInt(string key, out int v)
        {
            key = Uri.Path + "?" + key;
            if (PlayerPrefs.HasKey(key))
            {
                v = PlayerPrefs.GetInt(key);
                return true;
            }
            v = default;
            return false;
        }
        public bool TryGetPrefsFloat(string key, out float v)
        {
            key = Uri.Path + "?" + key;
            if (PlayerPrefs.HasKey(key))
            {
                v = PlayerPrefs.GetFloat(key);
                return true;
            }
            v = default;
            return false;
        }
        /// <summary>
        /// Writes under the same path-scoped key that the matching TryGet method reads.
        /// </summary>
        public void SetPrefsString(string key, string v)
        {
            key = Uri.Path + "?" + key;
            PlayerPrefs.SetString(key, v);
        }
        public void SetPrefsInt(string key, int v)
        {
            key = Uri.Path + "?" + key;
            PlayerPrefs.SetInt(key, v);
        }
        public void SetPrefsFloat(string key, float v)
        {
            key = Uri.Path + "?" + key;
            PlayerPrefs.SetFloat(key, v);
        }
    }
}
