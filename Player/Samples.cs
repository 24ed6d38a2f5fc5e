using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AlvoVel.Astar;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seltevel.Player
{
    /// <summary>
    /// The boot scene's sound object, and the sample scenes the Player builds instead of the boot scene with
    /// `--scene astar|scroll|images`: their objects and inspector values as the scenes' scripts imply them.
    /// </summary>
    public static class Samples
    {
        /// <summary>The boot scene's SoundManager and RwAudioMixer (one object): SFX and UI SFX sources, the BGM source on a child, blank clips, a mixer with its snapshots.</summary>
        public static void Sound(GameObject go)
        {
            var mixer = go.GetComponent<RwAudioMixer>();
            mixer.audioMixer = new AudioMixer { name = "Mixer" };
            mixer.snapshots = new[] { "Default", "Narration", "GameEnd" }.Select(n => new AudioMixerSnapshot { name = n }).ToArray();
            var sound = go.GetComponent<SoundManager>();
            sound.sfxSource = Object(go, "SFX", typeof(AudioSource)).GetComponent<AudioSource>();
            sound.sfxUISource = Object(go, "UISFX", typeof(AudioSource)).GetComponent<AudioSource>();
            sound.bgmSource = Object(go, "BGM", typeof(AudioSource)).GetComponent<AudioSource>();
            sound.clips = new[] { ("click", 0.2f), ("bgm_title", 30f) }.Select(c => new SoundClip { name = c.Item1, clip = AudioClip.Create(c.Item1, (int)(c.Item2 * 44100), 1, 44100, false) }).ToList();
        }

        /// <summary>Builds the named sample scene and wakes it; its root objects, or null for a name that is none.</summary>
        public static GameObject[] Build(string scene, Settings settings)
        {
            GameObject[] roots;
            switch (scene)
            {
                case "astar": roots = Astar(); break;
                case "scroll": roots = Scroll(); break;
                case "images": roots = Images(settings); break;
                default: return null;
            }
            foreach (var root in roots) root.SetActive(true);
            return roots;
        }

        /// <summary>
        /// 016's A* test scene: a floor, the map (20×20 cells of 1 m) with a wall baked as static, a goal and an
        /// agent that learns the map as it walks to the goal, the Monster that wanders and chases what it sees,
        /// the GameOver panel it shows, and AstarTestController's HUD.
        /// </summary>
        public static GameObject[] Astar()
        {
            var camera = Root("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            camera.transform.SetPositionAndRotation(new Vector3(10f, 25f, 10f), Quaternion.Euler(90f, 0f, 0f));
            var hud = Root("Tests", typeof(AstarTestController));
            var gameOver = Root("GameOver", typeof(Canvas));
            var panel = Object(gameOver, "Panel", typeof(Image));
            Object(panel, "Text", typeof(Text)).GetComponent<Text>().text = "Game Over";
            panel.SetActive(false);
            var floor = Root("Floor", typeof(BoxCollider));
            floor.transform.position = new Vector3(10f, -0.5f, 10f);
            floor.GetComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);

            var mapObject = Root("Map", typeof(AstarMap));
            var map = mapObject.GetComponent<AstarMap>();
            Set(map, "size", new Vector2Int(20, 20));
            Set(map, "unitFactor", 1f);
            var walls = Object(mapObject, "Walls");
            var wall = Object(walls, "Wall", typeof(BoxCollider));
            wall.transform.position = new Vector3(6f, 0.5f, 4f);
            wall.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 9f);
            Set(map, "staticObjects", new System.Collections.Generic.List<GameObject> { walls });
            var goal = Object(mapObject, "Goal");
            goal.transform.position = new Vector3(13f, 0f, 6f);

            var agentObject = Object(mapObject, "Agent", typeof(CharacterController), typeof(AstarAgentLearnPersonality), typeof(AstarCharacterController));
            agentObject.transform.position = new Vector3(2f, 0f, 2f);
            agentObject.layer = 8;
            agentObject.GetComponent<CharacterController>().radius = 0.2f;
            agentObject.GetComponent<CharacterController>().center = Vector3.up;
            var learn = agentObject.GetComponent<AstarAgentLearnPersonality>();
            typeof(AstarAgentLearnPersonality).GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(learn, null);
            var agent = agentObject.GetComponent<AstarAgent>();
            Set(agent, "useMultiThread", false);
            var walker = agentObject.GetComponent<AstarCharacterController>();
            Set(walker, "characterController", agentObject.GetComponent<CharacterController>());
            Set(walker, "useMoveFromAnimation", false);
            Set(walker, "autoWalkOnAwake", true);
            walker.RotateSpeed = 2f; // the scene's value: the default 180 × degrees overshoots
            walker.MoveSpeed = 1.5f;
            walker.Agent = agent;
            walker.Target = goal.transform;

            var monsterObject = Root("Monster", typeof(CharacterController), typeof(Monster));
            monsterObject.transform.position = new Vector3(13f, 0f, 8f);
            var monster = monsterObject.GetComponent<Monster>();
            monster.agent = monsterObject.GetComponent<CharacterController>();
            monster.agent.radius = 0.2f;
            monster.agent.center = Vector3.up;
            monster.speed = 2f;
            monster.rndMove = 0.2f;
            return new[] { camera, hud, gameOver, floor, mapObject, monsterObject };
        }

        /// <summary>013's sample: the mapping provider over a vertical ScrollRect (a 400×600 viewport) whose rows are the view prefab Sample01/AdaptiveScrollView.</summary>
        public static GameObject[] Scroll()
        {
            var canvas = Root("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            var scrollView = Object(canvas, "Scroll View", typeof(ScrollRect), typeof(AdaptiveScrollList), typeof(AdaptiveMappingDataProvider));
            var viewport = Object(scrollView, "Viewport").GetComponent<RectTransform>();
            viewport.sizeDelta = new Vector2(400f, 600f);
            var content = Object(viewport.gameObject, "Content").GetComponent<RectTransform>();
            content.sizeDelta = new Vector2(400f, 0f);
            var scroll = scrollView.GetComponent<ScrollRect>();
            scroll.viewport = viewport;
            scroll.content = content;
            scroll.horizontal = false;
            var list = scrollView.GetComponent<AdaptiveScrollList>();
            list.viewPreset = Resources.Load<GameObject>("Sample01/AdaptiveScrollView").GetComponent<AdaptiveScrollView>();
            list.padding = new RectOffset { left = 10, right = 10, top = 10, bottom = 10 };
            list.spacing = 10f;
            list.itemSize = 140f;
            return new[] { canvas, Root("EventSystem", typeof(EventSystem)) };
        }

        /// <summary>017's tester: clones a RawImage into the container every 0.1 s, each showing one of the image server's files.</summary>
        public static GameObject[] Images(Settings settings)
        {
            var canvas = Root("Canvas", typeof(RectTransform), typeof(Canvas));
            var container = Object(canvas, "Container").GetComponent<RectTransform>();
            container.sizeDelta = new Vector2(1440f, 2560f);
            var prefab = Object(canvas, "Image", typeof(RawImage)).GetComponent<RawImage>();
            var tester = Root("Tester", typeof(SImageDownloadManagerTester)).GetComponent<SImageDownloadManagerTester>();
            tester.container = container;
            tester.prefab = prefab;
            tester.save = true;
            tester.files = Directory.GetFiles(Path.Combine(settings.root, "stubs", "Servers", "images"), "*.png")
                .Select(f => settings.imageServer + Path.GetFileName(f)).OrderBy(f => f).ToArray();
            return new[] { canvas, tester.gameObject };
        }

        static GameObject Root(string name, params Type[] components)
        {
            var go = new GameObject(name, components.Where(t => t == typeof(RectTransform)).ToArray());
            go.SetActive(false);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>A child of the parent with the given components, a UI object under a RectTransform.</summary>
        static GameObject Object(GameObject parent, string name, params Type[] components)
        {
            var go = parent.transform is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>Sets a serialized field, private ones and those of base classes too, as the scene holds it.</summary>
        static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(field);
        }
    }
}
