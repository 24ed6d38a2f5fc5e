using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlvoVel;
using BeautifyEffect;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seltevel.Player
{
    /// <summary>The host's settings: where the servers' stand-in listens and where the content is.</summary>
    public class Settings
    {
        /// <summary>The servers Startup probes, in order (--server, once per address).</summary>
        public List<string> servers = new List<string>();
        public string logHost = "127.0.0.1";
        public int logPort = 5100;
        public string root = ".";
        /// <summary>A sample scene to build instead of the boot scene (--scene astar|scroll|images), and where the images it shows are served.</summary>
        public string scene;
        public string imageServer = "http://127.0.0.1:5300/images/";

        public static Settings Parse(string[] args)
        {
            var settings = new Settings();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--server": settings.servers.Add(args[i + 1]); break;
                    case "--log": var parts = args[i + 1].Split(':'); settings.logHost = parts[0]; settings.logPort = int.Parse(parts[1]); break;
                    case "--root": settings.root = args[i + 1]; break;
                    case "--scene": settings.scene = args[i + 1]; break;
                    case "--images": settings.imageServer = args[i + 1]; break;
                    default: throw new ArgumentException($"unknown setting {args[i]}");
                }
            }
            if (settings.servers.Count == 0) settings.servers.Add("http://127.0.0.1:5000/");
            return settings;
        }
    }

    /// <summary>Starts the engine and builds the boot scene as the Unity scene holds it.</summary>
    public static class Scene
    {
        public static Startup Start(Settings settings)
        {
            SLogger.networkServerAddress = settings.logHost;
            SLogger.networkServerPort = settings.logPort;
            EngineHost.persistentDataPath = Path.Combine(Path.GetTempPath(), "seltevel-player");
            var program = typeof(SLog).Assembly;
            EngineHost.Boot(program);
            settings.root = Path.GetFullPath(settings.root); // the samples read it after the working folder changes below
            Content.Use(ContentFolders(settings.root).ToArray());
            Directory.SetCurrentDirectory(ContentFolders(settings.root).First(f => f.Contains("010_Seltevel"))); // the app's local files (Music/Play's lyrics) resolve here
            var startup = settings.scene == null ? Build(settings) : null;
            if (settings.scene != null && Samples.Build(settings.scene, settings) == null) throw new ArgumentException($"no scene {settings.scene}: astar, scroll or images");
            EngineHost.SceneLoaded(program);
            return startup;
        }

        /// <summary>
        /// The boot scene's objects with their inspector values: the loading canvas and Startup (its server list
        /// is the setting), the UI root with the page navigator and router, the managers the start looks up, the
        /// icon capture (pictures of avatars), the message box, the sound manager and the event system. They wake
        /// together once built, Startup first.
        /// </summary>
        public static Startup Build(Settings settings)
        {
            var roots = new List<GameObject>();
            GameObject Root(string name, params Type[] components)
            {
                var go = new GameObject(name);
                go.SetActive(false);
                foreach (var type in components) go.AddComponent(type);
                roots.Add(go);
                return go;
            }

            var boot = Root("Startup", typeof(Startup));
            var loading = Child(boot, "LoadingCanvas", typeof(Canvas));
            var startup = boot.GetComponent<Startup>();
            startup.servers = settings.servers.ToArray();
            startup.appId = EngineHost.identifier;
            startup.appVersion = EngineHost.version;
            startup.progressRatio = new[] { 1f, 1f, 1f, 1f, 1f };
            startup.canvas = loading;
            startup.versionText = Child(loading, "Version", typeof(Text)).GetComponent<Text>();
            startup.messageText = Child(loading, "Message", typeof(Text)).GetComponent<Text>();
            startup.progressBar = Child(loading, "Progress", typeof(Image), typeof(UISmoothProgress)).GetComponent<UISmoothProgress>();

            var ui = Root("UI", typeof(UIManager));
            var pages = Child(ui, "Pages", typeof(PageNavigator), typeof(PageRouter));
            var uiManager = ui.GetComponent<UIManager>();
            uiManager.navigator = pages.GetComponent<PageNavigator>();
            uiManager.router = pages.GetComponent<PageRouter>();
            uiManager.startAnimation = Child(ui, "StartAnimation");
            uiManager.startAnimation.SetActive(false);
            var overlay = Root("LoadingOverlay", typeof(UILoadingOverlay));
            overlay.GetComponent<UILoadingOverlay>().blocker = Child(overlay, "Blocker");
            overlay.GetComponent<UILoadingOverlay>().blocker.SetActive(false);
            var messageBox = Root("MessageBox", typeof(UIMessageBox));
            messageBox.GetComponent<UIMessageBox>().messages = new[] { MessageBox(Child(messageBox, "Alert", typeof(Canvas))) };
            Samples.Sound(Root("Sound", typeof(SoundManager), typeof(RwAudioMixer)));
            Root("Managers", typeof(UserManager), typeof(InitItemManager), typeof(ItemManager), typeof(ClientSetting), typeof(MiniGameImageCache));
            var capture = Root("IconCapture", typeof(IconCaptureSystem)).GetComponent<IconCaptureSystem>();
            capture.size = new Vector2Int(64, 64);
            capture.scaleFactor = 1f;
            capture.cam = Child(capture.gameObject, "Camera", typeof(Camera)).GetComponent<Camera>();
            capture.tempTransform = Child(capture.gameObject, "Temp").transform;
            Root("EventSystem", typeof(EventSystem));
            Stage(Root, ui);

            foreach (var go in roots) go.SetActive(true);
            return startup;
        }

        /// <summary>
        /// The room's objects: the stage (the items' root, with its fader and the camera image the loading shows, and
        /// the tap-to-walk controller with its touch effect), the stage camera following the avatar through its default
        /// virtual camera, the items' context menu (pick up, paint).
        /// </summary>
        static void Stage(Func<string, Type[], GameObject> root, GameObject ui)
        {
            var stage = root("Stage", new[] { typeof(StageManager), typeof(StageController) });
            var manager = stage.GetComponent<StageManager>();
            manager.stageFader = Child(ui, "StageFader", typeof(Animator)).GetComponent<Animator>();
            var fader = new RuntimeAnimatorController();
            fader.states.Add(new AnimatorState { name = "FadeIn", transitions = { new AnimatorTransition { destination = "FadeOut", condition = "Complete" } } });
            fader.states.Add(new AnimatorState { name = "FadeOut" });
            manager.stageFader.runtimeAnimatorController = fader;
            manager.stageCamImage = Child(manager.stageFader.gameObject, "StageCamImage", typeof(RawImage)).GetComponent<RawImage>();
            stage.GetComponent<StageController>().touchEffect = new AssetReferenceGameObject("Effects/TouchEffect");

            var rig = root("StageCamera", new[] { typeof(StageCamera) });
            var camera = World(rig, "Camera", new Vector3(0f, 3f, -4f), typeof(Camera), typeof(Beautify), typeof(PhysicsRaycaster));
            camera.tag = "MainCamera";
            camera.transform.LookAt(Vector3.zero);
            var stageCamera = rig.GetComponent<StageCamera>();
            (stageCamera.cam, stageCamera.camBeautify, stageCamera.camTrans) = (camera.GetComponent<Camera>(), camera.GetComponent<Beautify>(), camera.transform);
            stageCamera.awesomeOffset = new Vector3(0f, 0f, 0f);
            stageCamera.defaultCam = World(rig, "DefaultCam", new Vector3(0f, 3f, -4f), typeof(StageVirtualCamera)).GetComponent<StageVirtualCamera>();
            (stageCamera.defaultCam.nearClip, stageCamera.defaultCam.farClip) = (0.3f, 100f);

            var menu = root("StageMenu", new[] { typeof(Canvas), typeof(UIStageContextMenu) }).GetComponent<UIStageContextMenu>();
            menu.ui = Child(menu.gameObject, "Menu");
            foreach (var (name, label, action) in new (string, string, UnityEngine.Events.UnityAction)[] { ("Pickup", "줍기", menu.Pickup), ("Paint", "칠하기", menu.Paint) })
            {
                var button = Child(menu.ui, name, typeof(Button));
                button.GetComponent<Button>().onClick.AddListener(action);
                Child(button, "Label", typeof(Text)).GetComponent<Text>().text = label;
            }

        }

        /// <summary>A child object in the world (not UI) at the local position, with the components.</summary>
        static GameObject World(GameObject parent, string name, Vector3 at, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = at;
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>The "def" box: a title, a message, an OK button.</summary>
        static UIMessageBehaviour MessageBox(GameObject box)
        {
            var behaviour = box.AddComponent<UIMessageBehaviour>();
            behaviour.layoutGroups = new RectTransform[0];
            behaviour.titleText = Child(box, "Title", typeof(Text)).GetComponent<Text>();
            behaviour.messageGroup = Child(box, "Message", typeof(TextGroup)).GetComponent<TextGroup>();
            Child(behaviour.messageGroup.gameObject, "Text", typeof(Text));
            var ok = Child(box, "OK", typeof(Button), typeof(UIMessageBoxButton));
            ok.GetComponent<UIMessageBoxButton>().positive = true;
            behaviour.positiveText = Child(ok, "Label", typeof(Text)).GetComponent<Text>();
            return behaviour;
        }

        /// <summary>A UI child of the parent with the given components.</summary>
        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>Every part's asset folder: src/Assets/Resources.</summary>
        public static IEnumerable<string> ContentFolders(string root)
        {
            foreach (var part in Directory.GetDirectories(root, "0*"))
            {
                var folder = Path.Combine(part, "src", "Assets", "Resources");
                if (Directory.Exists(folder)) yield return Path.GetFullPath(folder);
            }
        }
    }
}
