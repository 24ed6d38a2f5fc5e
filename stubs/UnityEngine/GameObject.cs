// Stand-in for UnityEngine.GameObject: components, active state in the hierarchy, component lookups and messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal bool m_DontDestroyOnLoad;
        internal bool m_ActiveSelf = true;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            EngineHost.Attach(this, rect ? new RectTransform() : new Transform());
            EngineHost.Register(this);
            if (components == null) return;
            foreach (var type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        /// <summary>An unregistered copy of the source's own state, for Instantiate to fill with copied components.</summary>
        internal GameObject(GameObject source)
        {
            name = source.name;
            hideFlags = source.hideFlags;
            m_ActiveSelf = source.m_ActiveSelf;
            tag = source.tag;
            layer = source.layer;
        }

        public Transform transform => m_Transform;
        /// <summary>The scene the object is in; a loaded asset (prefab) is in none.</summary>
        public SceneManagement.Scene scene => new SceneManagement.Scene { isValid = !EngineHost.IsAsset(this) };
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) EngineHost.HierarchyActiveChanged(this, !was);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>The first active object with the name.</summary>
        public static GameObject Find(string name) => EngineHost.FindActive(name);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                    EngineHost.ReplaceTransform(this, new RectTransform());
                return m_Transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (required != null && GetComponent(required) == null) AddComponent(required);
            // Unity refuses a second instance of a class marked DisallowMultipleComponent, logging
            // an error and returning null. This stub creates and attaches the new component
            // without that check.
            var component = (Component)Activator.CreateInstance(componentType, true);
            SerializedDefaults.Fill(component);
            EngineHost.Attach(this, component);
            EngineHost.Added(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (c is T t && c) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (type.IsInstanceOfType(c) && c) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components)
                if (c is T t && c) list.Add(t);
            return list.ToArray();
        }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(m_Transform, list, includeInactive);
            return list.ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>());
        }
        static void Collect<T>(Transform t, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.m_Components)
                if (c is T item && c) list.Add(item);
            foreach (var child in t.m_Children.ToArray())
                Collect(child, list, includeInactive);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || !c) continue;
                var method = Messages.Find(c.GetType(), methodName);
                if (method == null) continue;
                received = true;
                Messages.Invoke(c, method, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }

    /// <summary>Finds and calls the engine messages (Awake, Update, OnApplicationQuit…) on scripts, as the engine does by name.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name), out var found)) return found;
                MethodInfo method = null;
                for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) { method = m; break; }
                return s_Cache[(type, name)] = method;
            }
        }

        public static object Invoke(Object target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }

        public static object Send(Object target, string name, object arg = null)
        {
            var method = Find(target.GetType(), name);
            if (method == null) return null;
            return Invoke(target, method, method.GetParameters().Length == 0 ? null : new[] { arg });
        }
    }
}
