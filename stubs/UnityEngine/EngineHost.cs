// Stand-in for the Unity player loop: the host's handle on the engine (start, frames, pause, quit) and the lifecycle it drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// What Unity's player does around the scripts: runs the [RuntimeInitializeOnLoadMethod] methods, steps frames
    /// (FixedUpdate, Start, Update, coroutines, posted continuations, LateUpdate, end of frame, Destroy), and raises
    /// pause, focus and quit. The host (Player/, the tests) calls it; scripts never do.
    /// </summary>
    public static partial class EngineHost
    {
        /// <summary>Seconds each frame advances (Time.deltaTime at timeScale 1): fixed, so runs repeat.</summary>
        public static float frameStep = 1f / 60f;
        public static string identifier = "com.seltevel.app";
        public static string version = "1.0.0";
        /// <summary>
        /// Both folders sit under the system temp folder here, unlike Unity, where
        /// Application.persistentDataPath and Application.temporaryCachePath are per-platform,
        /// per-app folders chosen by the player.
        /// </summary>
        public static string persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Seltevel");
        public static string temporaryCachePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Seltevel-cache");
        /// <summary>The URLs the program asked to open (Application.OpenURL), oldest first.</summary>
        public static readonly List<string> openedURLs = new List<string>();

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<(Object target, float time)> s_DestroyQueue = new List<(Object, float)>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly MainThreadContext s_Context = new MainThreadContext();
        internal static int s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
        static bool s_QuitRequested;

        public static bool isQuitting { get; private set; }
        public static SynchronizationContext mainThreadContext => s_Context;

        /// <summary>Makes the calling thread the main thread and runs the [RuntimeInitializeOnLoadMethod] methods of the assemblies, before the scene loads.</summary>
        public static void Boot(params Assembly[] assemblies)
        {
            BindMainThread();
            Application.isPlaying = true;
            isQuitting = false;
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance); // Unity's runtime has the code pages (EUC-KR lyrics)
            foreach (var type in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
                RunInitializers(assemblies, type);
        }

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods meant for after the scene has loaded (the default kind).</summary>
        public static void SceneLoaded(params Assembly[] assemblies) => RunInitializers(assemblies, RuntimeInitializeLoadType.AfterSceneLoad);

        static void RunInitializers(Assembly[] assemblies, RuntimeInitializeLoadType loadType)
        {
            foreach (var assembly in assemblies)
                foreach (var type in assembly.GetTypes())
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attribute == null || attribute.loadType != loadType || method.GetParameters().Length != 0) continue;
                        try { method.Invoke(null, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    }
        }

        static void BindMainThread()
        {
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            BindMainThread();
            Time.Advance(frameStep);
            Input.NextFrame();
            NextTouch();
            RunLater();

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                foreach (var b in Snapshot()) if (b.m_Started && b.isActiveAndEnabled) Messages.Send(b, "FixedUpdate");
                ResumeCoroutines(YieldKind.FixedUpdate);
            }

            foreach (var b in Snapshot())
                if (!b.m_Started && b.isActiveAndEnabled) CallStart(b);
            foreach (var b in Snapshot())
                if (b.m_Started && b.isActiveAndEnabled) Messages.Send(b, "Update");
            ResumeCoroutines(YieldKind.NextFrame);
            s_Context.Pump();
            foreach (var b in Snapshot())
                if (b.m_Started && b.isActiveAndEnabled) Messages.Send(b, "LateUpdate");
            foreach (var b in Snapshot())
                if (b.m_Started && b.isActiveAndEnabled) Messages.Send(b, "OnGUI");
            ResumeCoroutines(YieldKind.EndOfFrame);

            for (int i = 0; i < s_DestroyQueue.Count; i++)
            {
                if (s_DestroyQueue[i].time > Time.time) continue;
                var target = s_DestroyQueue[i].target;
                s_DestroyQueue.RemoveAt(i--);
                DestroyNow(target);
            }
            if (s_QuitRequested) Quit();
        }

        /// <summary>Runs frames until the condition holds or the count runs out; says whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        /// <summary>A key press from the host (Escape is back): down in the next frame, up in the one after.</summary>
        public static void PressKey(KeyCode key) => Input.Press(key);
        /// <summary>A shake of the device from the host: Input.acceleration is the jolt in the next frame, then at rest.</summary>
        public static void Shake(Vector3 jolt) => Input.Shake(jolt);

        /// <summary>The player pausing or resuming: OnApplicationPause to every script on an active object.</summary>
        public static void Pause(bool paused) => Broadcast("OnApplicationPause", paused);
        /// <summary>The player losing or gaining focus: OnApplicationFocus to every script on an active object.</summary>
        public static void Focus(bool focused) => Broadcast("OnApplicationFocus", focused);

        /// <summary>The player quitting: OnApplicationQuit to every script on an active object, then every object destroyed.</summary>
        public static void Quit()
        {
            s_QuitRequested = false;
            if (isQuitting) return;
            isQuitting = true;
            Broadcast("OnApplicationQuit", null);
            foreach (var go in s_GameObjects.ToArray())
                if (go && go.m_Transform.m_Parent == null) DestroyNow(go);
            s_Coroutines.Clear();
            s_DestroyQueue.Clear();
            s_Assets.Clear();
            Application.isPlaying = false;
        }

        internal static void RequestQuit() => s_QuitRequested = true;

        static void Broadcast(string message, object arg)
        {
            foreach (var b in Snapshot())
                if (b.gameObject.activeInHierarchy) Messages.Send(b, message, arg);
        }

        static MonoBehaviour[] Snapshot() => s_Behaviours.ToArray();

        /// <summary>The scene's root objects, in creation order.</summary>
        public static GameObject[] Roots() => s_GameObjects.Where(go => go && go.m_Transform.m_Parent == null).ToArray();

        // ---- object registry and lifecycle -------------------------------------------------------------

        internal static void Register(GameObject go) => s_GameObjects.Add(go);

        /// <summary>The scene's objects or components of the type (not loaded assets), in creation order.</summary>
        internal static IEnumerable<T> FindObjects<T>(bool includeInactive) where T : Object
            => s_GameObjects.Where(go => go && !IsAsset(go) && (includeInactive || go.activeInHierarchy))
                .SelectMany(go => go.m_Components.OfType<T>().Concat(go is T self ? new[] { self } : Enumerable.Empty<T>()))
                .Where(o => o && (includeInactive || !(o is Behaviour b) || b.enabled));

        internal static GameObject FindActive(string name) => s_GameObjects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);

        internal static void Attach(GameObject go, Component component)
        {
            component.m_GameObject = go;
            go.m_Components.Add(component);
            if (component is Transform t) go.m_Transform = t;
        }

        internal static void ReplaceTransform(GameObject go, Transform replacement)
        {
            var old = go.m_Transform;
            replacement.m_GameObject = go;
            replacement.m_Parent = old.m_Parent;
            replacement.m_Children = old.m_Children;
            replacement.localPosition = old.localPosition;
            replacement.localRotation = old.localRotation;
            replacement.localScale = old.localScale;
            foreach (var child in replacement.m_Children) child.m_Parent = replacement;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = replacement;
            go.m_Components[go.m_Components.IndexOf(old)] = replacement;
            go.m_Transform = replacement;
            old.m_Destroyed = true;
        }

        internal static void Added(Component component)
        {
            if (!(component is Behaviour b)) return;
            if (b is MonoBehaviour mb) AddBehaviour(mb);
            if (b.gameObject.activeInHierarchy) Activate(b);
        }

        static int OrderOf(MonoBehaviour b) => b.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        internal static void AddBehaviour(MonoBehaviour b)
        {
            // Scripts with the same order run here in the order they were added, since the loop
            // only steps back past strictly larger orders. Unity gives no such promise among equal
            // orders, and it also takes orders from the project's execution order settings, not
            // only from DefaultExecutionOrder.
            int order = OrderOf(b), index = s_Behaviours.Count;
            while (index > 0 && OrderOf(s_Behaviours[index - 1]) > order) index--;
            s_Behaviours.Insert(index, b);
        }

        static void Activate(Behaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Messages.Send(b, "Awake");
            }
            if (b.enabled && !b.m_EnableCalled && b && b.gameObject.activeInHierarchy)
            {
                b.m_EnableCalled = true;
                Messages.Send(b, "OnEnable");
            }
        }

        static void Deactivate(Behaviour b)
        {
            if (!b.m_EnableCalled) return;
            b.m_EnableCalled = false;
            Messages.Send(b, "OnDisable");
        }

        static void CallStart(MonoBehaviour b)
        {
            b.m_Started = true;
            var method = Messages.Find(b.GetType(), "Start");
            if (method == null) return;
            if (Messages.Invoke(b, method, null) is IEnumerator routine && b.gameObject.activeInHierarchy)
                StartCoroutine(b, routine);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is Behaviour b) || !b) continue;
                if (active) Activate(b);
                else
                {
                    Deactivate(b);
                    if (b is MonoBehaviour mb) StopCoroutine(mb, null);
                }
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) HierarchyActiveChanged(child.gameObject, active);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.gameObject.activeInHierarchy) return;
            if (b.enabled) Activate(b);
            else Deactivate(b);
        }

        internal static void MarkDontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.m_Transform.m_Parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_DontDestroyOnLoad = true;
        }

        /// <summary>Whether the object was kept over scene loads with DontDestroyOnLoad.</summary>
        public static bool IsDontDestroyOnLoad(GameObject go) => go.m_DontDestroyOnLoad;

        internal static void QueueDestroy(Object target, float delay)
        {
            if (target == null) return;
            s_DestroyQueue.Add((target, Time.time + delay));
        }

        internal static void DestroyNow(Object target)
        {
            if (target == null) return;
            switch (target)
            {
                case GameObject go:
                    if (go.activeInHierarchy) HierarchyActiveChanged(go, false);
                    DestroyTree(go);
                    go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component component:
                    if (component is Behaviour b) Deactivate(b);
                    DestroyComponent(component, true);
                    break;
                default:
                    target.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var child in go.m_Transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.m_Components.ToArray()) DestroyComponent(c, false);
            go.m_Destroyed = true;
            s_GameObjects.Remove(go);
        }

        /// <summary>A component's teardown: a script's coroutines stopped, the script off the frame loop and sent OnDestroy if it woke; a detached component leaves its object's list while it still counts as alive (the list's Remove matches by Unity's ==).</summary>
        static void DestroyComponent(Component c, bool detach)
        {
            if (c is MonoBehaviour b)
            {
                StopCoroutine(b, null);
                s_Behaviours.Remove(b);
                if (b.m_Awoken) Messages.Send(b, "OnDestroy");
            }
            if (detach) c.gameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // ---- coroutines ---------------------------------------------------------------------------------

        internal enum YieldKind { NextFrame, Seconds, EndOfFrame, FixedUpdate, Coroutine, AsyncOperation }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            s_Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine.m_Done ? null : coroutine;
        }

        internal static void StopCoroutine(MonoBehaviour owner, object routine)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (c.m_Owner == owner && (routine == null || routine == c || routine == c.m_Routine)) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_Coroutines.Remove(c);
        }

        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, c.m_Owner); Finish(c); return; }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) Finish(c);
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
                c.m_Waiting = yielded;
                c.m_WaitFrame = Time.frameCount;
                switch (yielded)
                {
                    case WaitForSeconds w: c.m_Kind = YieldKind.Seconds; c.m_ResumeTime = Time.time + w.m_Seconds; break;
                    case WaitForEndOfFrame _: c.m_Kind = YieldKind.EndOfFrame; break;
                    case WaitForFixedUpdate _: c.m_Kind = YieldKind.FixedUpdate; break;
                    case Coroutine _: c.m_Kind = YieldKind.Coroutine; break;
                    case AsyncOperation _: c.m_Kind = YieldKind.AsyncOperation; break;
                    default: c.m_Kind = YieldKind.NextFrame; break;
                }
                return;
            }
        }

        static void ResumeCoroutines(YieldKind phase)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (!c.m_Owner || !c.m_Owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                bool resume;
                switch (c.m_Kind)
                {
                    case YieldKind.NextFrame: resume = phase == YieldKind.NextFrame && c.m_WaitFrame < Time.frameCount; break;
                    case YieldKind.Seconds: resume = phase == YieldKind.NextFrame && Time.time >= c.m_ResumeTime; break;
                    case YieldKind.Coroutine: resume = phase == YieldKind.NextFrame && ((Coroutine)c.m_Waiting).m_Done; break;
                    case YieldKind.AsyncOperation: resume = phase == YieldKind.NextFrame && ((AsyncOperation)c.m_Waiting).isDone; break;
                    default: resume = phase == c.m_Kind && c.m_WaitFrame <= Time.frameCount; break;
                }
                if (resume) Step(c);
            }
        }

        /// <summary>The main thread's SynchronizationContext: posted continuations run once a frame, so `await Task.Yield()` resumes next frame.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback callback, object state)> m_Queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (m_Queue) m_Queue.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == s_MainThreadId) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
                    done.Wait();
                    if (error != null) throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            public void Pump()
            {
                int count;
                lock (m_Queue) count = m_Queue.Count;
                for (int i = 0; i < count; i++)
                {
                    (SendOrPostCallback callback, object state) item;
                    lock (m_Queue) item = m_Queue.Dequeue();
                    try { item.callback(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
