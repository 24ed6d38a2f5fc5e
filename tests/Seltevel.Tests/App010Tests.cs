/*
 * Runs the boot scene that Seltevel.Player.Scene.Build makes from settings listing a refused
 * loopback port before a local MinezaWebApi, then checks the start and page navigation. AppFixture
 * builds the scene once for the class, and every test's constructor polls until
 * Startup.IsInitialized. All tests share UIManager.main's navigator and its history, which is why
 * three of the four begin with Go("/").
 */
using System;
using System.IO;
using System.Linq;
using ElementManagement;
using MINEZA;
using Seltevel.Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Seltevel.Tests.Frames;

namespace Seltevel.Tests
{
    /// <summary>
    /// The boot scene as the Player builds it, against the web API stand-in: the first server refuses, the second
    /// answers. Started once for the tests of 010's start and page navigation.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public readonly MinezaWebApi Server = new MinezaWebApi(0, 0);
        public readonly string Refused;
        public readonly Startup Startup;

        public AppFixture()
        {
            // ClosedPort gives a loopback port nothing listens on, so the first server in the list
            // is refused and the start must move on to the next.
            Refused = Loopback.ClosedPort().ToString();
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Seltevel.sln"))) root = Path.GetDirectoryName(root);
            Seltevel.Player.Content.Use(Seltevel.Player.Scene.ContentFolders(root).ToArray());
            var settings = new Seltevel.Player.Settings();
            settings.servers.Add(Refused);
            settings.servers.Add(Server.Address.ToString());
            EngineHost.Frame(); // the scene is built on the engine's thread, as the Player builds it after Boot
            // Build returns the Startup whose connection flags, progress bar, canvas and version
            // text the tests read; the start goes on over later frames, which the test constructor
            // waits for.
            Startup = Seltevel.Player.Scene.Build(settings);
        }

        public void Dispose()
        {
            // Roots named Assets or whose names contain Callback or Driver are left in place;
            // Destroy takes effect at the frame's end, so one frame runs before the app instance
            // and the server are disposed.
            foreach (var root in EngineHost.Roots()) if (root.name != "Assets" && !root.name.Contains("Callback") && !root.name.Contains("Driver")) UnityEngine.Object.Destroy(root);
            EngineHost.Frame();
            RApp.DefaultInstance?.Dispose();
            Server.Dispose();
        }
    }

    /// <summary>010: the start from the boot scene, and page navigation.</summary>
    [Collection("Engine")]
    public class App010Tests : IClassFixture<AppFixture>
    {
        readonly AppFixture app;
        public App010Tests(AppFixture app)
        {
            this.app = app;
            Assert.True(Until(() => app.Startup.IsInitialized), "the start did not finish");
        }

        static PageNavigator Navigator => UIManager.main.navigator;

        /// <summary>
        /// LockCanvas is the default flag, and the call returns only once the navigation task ends,
        /// so the asserts after it see the new CurrentPage.
        /// </summary>
        static void Go(string uri, EPageNavigationFlags flags = EPageNavigationFlags.LockCanvas) => Wait(Navigator.Go(uri, flags), 20, "navigation did not end");

        static GameObject Find(string id) => Navigator.CurrentPage.Context.SelectFirst("#" + id).gameObject;

        [Fact]
        public void Start_ProbesPastARefusingServer_ThenConnectsLoadsAndShowsTheTitle()
        {
            // These checks run before any navigation: the start has gone past the refused server,
            // pointed the default app's Host at the answering one, filled the progress bar and
            // hidden its canvas.
            Assert.True(app.Startup.IsConnectedServer);
            Assert.Equal(app.Server.Address, RApp.DefaultInstance.Host);
            Assert.Equal(1f, app.Startup.progressBar.Value);
            Assert.False(app.Startup.canvas.activeSelf);
            Assert.Equal("v" + EngineHost.version, app.Startup.versionText.text);
            Go("/");
            Assert.IsType<Pages_Auth_Title>(Navigator.CurrentPage);
            Assert.True(UIManager.main.startAnimation.activeSelf);
            Assert.NotNull(Localize.GetFont(false));
        }

        [Fact]
        public void Navigation_KeepsHistoryByItsFlags_WithPopupsQueriesAndFallbacks()
        {
            TestContent.Folder(
                ("Pages/Test/Plain.xml", TestContent.View("<Object data:name=\"Plain\"><Component type=\"Seltevel.BasePage\" /><Component type=\"UnityEngine.Canvas\" /><Component type=\"UnityEngine.UI.GraphicRaycaster\" /></Object>")),
                ("Pages/Test/Popup.xml", TestContent.View("<Object data:name=\"Popup\"><Component type=\"Seltevel.BasePage\" data:IsPopup=\"True\" /><Component type=\"UnityEngine.Canvas\" /><Component type=\"UnityEngine.UI.GraphicRaycaster\" /></Object>")),
                ("Pages/Test/Card.xml", TestContent.View("<Object data:name=\"Card\"><Component type=\"Seltevel.BasePage\" /><Component type=\"UnityEngine.Canvas\" /><Component type=\"UnityEngine.UI.GraphicRaycaster\" />"
                    + "<Component type=\"ActiveDelegation\"><activeTarget><item src=\"id://cardBody\" /></activeTarget></Component><Component type=\"UnityEngine.UI.Image\"><sprite src=\"addr://Sprites/Star\" /></Component>"
                    + "<Object id=\"cardBody\" data:name=\"body\" /><Object id=\"cardBody\" data:name=\"shade\" /></Object>")), // an id two share: the first
                ("Sprites/Star.png", ""));
            Go("/");
            var title = Navigator.CurrentPage;
            Go("/Pages/Test/Plain?x=1&y=a%20b");
            var plain = Navigator.CurrentPage;
            Assert.Equal(("1", "a b"), (plain.Parameters["x"], plain.Parameters["y"]));
            UIManager.main.GlobalProperty["z"] = "global";
            // The page has no z parameter, so GetParameter falls back to the GlobalProperty value
            // set just before.
            Assert.Equal("global", plain.GetParameter("z", null));
            Assert.False(title.gameObject.activeSelf);

            Go("/Pages/Test/Popup");
            // A popup leaves the page under it active but disables its GraphicRaycaster, so taps
            // reach only the popup; closing the popup with Back enables it again.
            Assert.True(plain.gameObject.activeSelf);
            Assert.False(plain.GetComponent<GraphicRaycaster>().enabled);
            var closed = Navigator.Back();
            Assert.True(Until(() => closed.IsCompleted));
            Assert.Same(plain, Navigator.CurrentPage);
            Assert.True(plain.GetComponent<GraphicRaycaster>().enabled);
            Go("/Pages/Test/Popup");
            Go("/Pages/Auth/SignUp");
            Assert.Equal(3, Navigator.HistoryCount);

            // Against the count of 3 above, ClearBefore makes SignIn current with the count
            // unchanged, and ClearMatchUrl with the exact earlier Plain URL, query included, drops
            // it to 2.
            Go("/Pages/Auth/SignIn", EPageNavigationFlags.ClearBefore);
            Assert.IsType<Pages_Auth_SignIn>(Navigator.CurrentPage);
            Assert.Equal(3, Navigator.HistoryCount);
            Go("/Pages/Test/Plain?x=1&y=a%20b", EPageNavigationFlags.ClearMatchUrl);
            Assert.Equal(2, Navigator.HistoryCount);

            var back = Navigator.Back();
            Assert.True(Until(() => back.IsCompleted));
            Assert.Same(title, Navigator.CurrentPage);
            Assert.True(title.gameObject.activeSelf);
            Go(UIManager.main.router.appHostUri[0] + "/Pages/Test/Plain");
            Assert.Equal("Plain", Navigator.CurrentPage.name.Replace("(Clone)", ""));
            Go("/");
            Assert.Equal(1, Navigator.HistoryCount);
            Assert.IsType<Pages_Auth_Title>(Navigator.CurrentPage);
            Go("/Pages/Test/Card");
            var card = Navigator.CurrentPage;
            Assert.Same(card.transform.Find("body").gameObject, card.GetComponent<ActiveDelegation>().activeTarget[0]);
            Assert.Equal("Star", card.GetComponent<Image>().sprite.name);
        }

        [Fact]
        public void APage_IsReadyOnlyOnceThePagesOwnLoadingHasEnded()
        {
            Go("/");
            // Holds an Html loading entry; while it is held the SignIn page stays not ready even
            // after ten frames, and disposing it lets isReady turn true.
            var loading = LoadingProcess.LoadingProcessSystem.Take(LoadingProcess.LoadingType.Html, this);
            Go("/Pages/Auth/SignIn");
            EngineHost.Frames(10);
            Assert.False(Navigator.CurrentPage.isReady);
            loading.Dispose();
            Assert.True(Until(() => Navigator.CurrentPage.isReady));
        }

        [Fact]
        public void Hrefs_NavigateAndCallPageMethods_PrefsRemember_EscapeGoesBack()
        {
            Go("/");
            // The PlayerPrefs key is the page path plus "?id", and a value stored under it before
            // the tap is what fills the id field on the SignIn page.
            PlayerPrefs.SetString("/Pages/Auth/SignIn?id", "kid@localhost");
            Assert.True(EngineHost.Tap(Find("signIn")));
            Assert.True(Until(() => Navigator.CurrentPage is Pages_Auth_SignIn page && page.isReady));
            Assert.Equal("kid@localhost", Find("id").GetComponent<InputField>().text);

            Find("pw").GetComponent<InputField>().text = "wrong-password";
            Assert.True(EngineHost.Tap(Find("signInBtn")));
            var box = UIMessageBox.main.FindBox("def");
            // A failed sign-in shows the "def" message box and makes the sign-in button
            // interactable again; waiting for both keeps the box from being read before the
            // request has ended.
            Assert.True(Until(() => box.gameObject.activeSelf && Find("signInBtn").GetComponent<Button>().interactable));
            Assert.Equal("FailReason", box.titleText.text);
            Assert.Equal("kid@localhost", PlayerPrefs.GetString("/Pages/Auth/SignIn?id"));
            Assert.False(RApp.DefaultInstance.IsAuthenticated);
            var again = UIMessageBox.Alert("FailReason", "again");
            Assert.True(again.Hide() && again.Status == UIMessageBoxStatus.No); // closed by its Hide, not a button: a wait on it ends

            var back = new GameObject("back", typeof(RectTransform));
            back.transform.SetParent(Navigator.CurrentPage.transform, false);
            // A BackButtonBehaviour on the current page takes the Escape press: its onBack runs
            // once and the page stays.
            back.AddComponent<BackButtonBehaviour>();
            int backs = 0;
            back.GetComponent<BackButtonBehaviour>().onBack.AddListener(() => backs++);
            EngineHost.PressKey(KeyCode.Escape);
            EngineHost.Frames(3);
            Assert.Equal(1, backs);
            Assert.IsType<Pages_Auth_SignIn>(Navigator.CurrentPage);

            UnityEngine.Object.Destroy(back);
            // Destroy takes effect only at the frame's end, so one frame runs before Escape is
            // pressed again; with no back button left, Escape goes back to the title.
            EngineHost.Frame();
            EngineHost.PressKey(KeyCode.Escape);
            Assert.True(Until(() => Navigator.CurrentPage is Pages_Auth_Title));
        }
    }
}
