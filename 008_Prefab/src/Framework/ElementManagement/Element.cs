/*
 * Element is a UI tree node whose attributes are stored as strings and pushed onto the
 * GameObject's Text, InputField, Graphic or Image on Awake and again on each SetAttribute.
 * Selection goes through Selector. Templates are parked under a stash and copied by Clone. A tap
 * runs the registered click delegates first and then the href. The href either calls a method
 * found by reflection on the scripts from this object upward, or is passed to onNavigate as a URI.
 */
using AlvoVel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace ElementManagement
{
    /// <summary>
    /// What callers can use without the concrete type: selection, templates and cloning, data and
    /// attributes.
    /// </summary>
    public interface IElement
    {
        Element SelectFirst(string query);
        PList<Element> Select(string query);
        Transform Container { get; }
        void MakeTemplate(Transform stash);
        IElement Clone(IElement parent);
        object GetData(string key);
        string GetAttribute(string key);
        void SetAttribute(string key, object value);
    }

    /// <summary>
    /// A node of the UI tree, found by selectors (#id, .class, tag = the object's name; a space means descendant),
    /// with attributes (text, sprite, color, href…), class names and data. A tap on an element with an href
    /// navigates to it, or calls the method it names ("Method(this, 1)") on the nearest script above that has it.
    /// </summary>
    [DisallowMultipleComponent]
    public class Element : SMonoBehaviour, IElement, IPointerClickHandler
    {
        const string TAG = "Element";
        /// <summary>
        /// When true, Clone writes a debug line naming the copy and its target.
        /// </summary>
        public static bool LOGG;
        /// <summary>Where a URI in an href goes; set by the app (UIManager).</summary>
        public static Func<string, Task> onNavigate;

        [Serializable]
        public class AttributeItem
        {
            public string key;
            public string value;
        }

        [SerializeField] private string m_Id;
        [SerializeField] private List<string> m_ClassNames = new List<string>();
        /// <summary>
        /// Values are kept as strings, so a Color or Sprite given to SetAttribute survives here
        /// only in string form.
        /// </summary>
        [SerializeField] private List<AttributeItem> m_Attributes = new List<AttributeItem>();
        [SerializeField] private Transform m_Container;

        /// <summary>
        /// Neither this nor clicks is serialized, so Instantiate does not copy them and a clone
        /// starts with no data and no click handlers.
        /// </summary>
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();
        private readonly List<Delegate> clicks = new List<Delegate>();

        public string Id { get => m_Id; set => m_Id = value; }
        public Transform Container => m_Container != null ? m_Container : transform;
        /// <summary>
        /// Starts from the parent so this element is not found itself, and includes inactive
        /// ancestors.
        /// </summary>
        public Element Parent => transform.parent != null ? transform.parent.GetComponentInParent<Element>(true) : null;

        private void Awake()
        {
            // Shows the stored attributes before first use, so a clone also shows its template's
            // attributes.
            Apply();
        }

        #region Select
        public PList<Element> Select(string query) => Select<Element>(query);
        public PList<T> Select<T>(string query) => Selector.Select<T>(this, query);
        public Element SelectFirst(string query) => SelectFirst<Element>(query);
        public T SelectFirst<T>(string query)
        {
            // The pooled list is disposed once its first item is read; default is returned when
            // nothing matches.
            using (var list = Select<T>(query)) return list.Count > 0 ? list[0] : default;
        }
        public Element GetChild(int index)
        {
            // n counts only children that carry an Element. With children [A, plain object, B],
            // GetChild(1) returns B.
            for (int i = 0, n = 0; i < Container.childCount; i++)
            {
                var child = Container.GetChild(i).GetComponent<Element>();
                if (child != null && n++ == index) return child;
            }
            return null;
        }
        #endregion

        #region Class names
        public void AddClassName(string className) { if (!m_ClassNames.Contains(className)) m_ClassNames.Add(className); }
        public void RemoveClassName(string className) => m_ClassNames.Remove(className);
        public bool HasClassName(string className) => m_ClassNames.Contains(className);
        public string GetClassName() => m_ClassNames.FirstOrDefault();
        public string GetClassName(int index) => m_ClassNames.TryGet(index);
        public IEnumerable<string> GetClassNames() => m_ClassNames;
        public int GetClassNamesCount() => m_ClassNames.Count;
        #endregion

        #region Attributes
        /// <summary>
        /// For "text", only an InputField or Text counts, so a stored "text" entry alone does not
        /// make this true.
        /// </summary>
        public bool HasAttribute(string key) => key == "text" ? GetComponent<InputField>() != null || FindText() != null : m_Attributes.Any(a => a.key == key);
        public void RemoveAttribute(string key) => m_Attributes.RemoveAll(a => a.key == key);

        /// <summary>The attribute's value; "text" is the text shown (or typed) now.</summary>
        public string GetAttribute(string key)
        {
            if (!HasAttribute(key)) throw new KeyNotFoundException($"No attribute '{key}' on element '{name}'");
            return GetAttributeOrNull(key);
        }
        public string GetAttributeOrNull(string key)
        {
            // An InputField wins over a Text; the stored value is used only when neither is
            // present.
            if (key == "text")
            {
                var input = GetComponent<InputField>();
                if (input != null) return input.text;
                var text = FindText();
                if (text != null) return text.text;
            }
            return m_Attributes.FirstOrDefault(a => a.key == key)?.value;
        }

        public void SetAttribute(string key, object value)
        {
            var item = m_Attributes.FirstOrDefault(a => a.key == key);
            if (item == null) m_Attributes.Add(item = new AttributeItem() { key = key });
            // Colors are stored as #RRGGBBAA so that Apply can parse them back; null stays null.
            item.value = value is Color c ? "#" + ColorUtility.ToHtmlStringRGBA(c) : value?.ToString();
            // The object itself is applied, not its string, so a Sprite is assigned directly here,
            // while Apply later has only its text.
            ApplyAttribute(key, value);
        }

        /// <summary>Shows every attribute on the UI components.</summary>
        public void Apply()
        {
            // From here, values are strings: a sprite is then loaded by address and a color parsed
            // from HTML form.
            foreach (var item in m_Attributes.ToArray()) ApplyAttribute(item.key, item.value);
        }

        private Text FindText() => GetComponent<Text>() ?? GetComponentInChildren<Text>(true);

        private void ApplyAttribute(string key, object value)
        {
            switch (key)
            {
                case "text":
                    var input = GetComponent<InputField>();
                    if (input != null) input.text = value?.ToString();
                    else { var text = FindText(); if (text != null) text.text = value?.ToString(); }
                    break;
                case "color":
                    var graphic = GetComponent<Graphic>();
                    // A value that is neither a Color nor parseable leaves the color unchanged.
                    if (graphic != null && (value is Color c || ColorUtility.TryParseHtmlString(value?.ToString(), out c))) graphic.color = c;
                    break;
                case "sprite":
                    var image = GetComponent<Image>();
                    if (image == null) break;
                    // A Sprite or null is assigned at once; any other value is taken as an
                    // Addressables address and loaded asynchronously.
                    if (value is Sprite sprite || value == null) image.sprite = (Sprite)value;
                    else Addressables.LoadAssetAsync<Sprite>(value.ToString()).Completed += op =>
                    {
                        // The image is checked again because the element may be destroyed before
                        // the load completes.
                        if (op.Status == AsyncOperationStatus.Succeeded && image) image.sprite = op.Result;
                        else SLog.Warn(TAG, $"Can't load sprite '{value}'");
                    };
                    break;
            }
        }
        #endregion

        #region Data
        public void SetData(string key, object value) => data[key] = value;
        public object GetData(string key) => data.TryGetValue(key, out var v) ? v : null;
        /// <summary>
        /// Returns default when the key is missing or the value is of another type.
        /// </summary>
        public T GetData<T>(string key) => data.TryGetValue(key, out var v) && v is T t ? t : default;
        public Element GetDataElem(string key)
        {
            var value = GetData(key);
            // When a list is stored, its first element stands for it.
            if (value is IList<Element> list) return list.Count > 0 ? list[0] : null;
            return value as Element;
        }
        #endregion

        #region Tree
        public void SetActive(bool active) => gameObject.SetActive(active);
        public void SetSibling(int index) => transform.SetSiblingIndex(index);

        /// <summary>Keeps this element, hidden under the stash, as the template that Clone copies.</summary>
        public void MakeTemplate(Transform stash)
        {
            transform.SetParent(stash, false);
            gameObject.SetActive(false);
        }

        /// <summary>A shown copy of this template, added to the parent's container.</summary>
        public IElement Clone(IElement parent)
        {
            // A parent that is not an Element, or null, puts the copy at the scene root.
            var target = parent is Element p ? p.Container : null;
            var copy = Instantiate(gameObject, target, false);
            // Drops the "(Clone)" suffix Unity adds, so selectors that match by object name still
            // find the copy.
            copy.name = name;
            copy.SetActive(true);
            if (LOGG) SLog.Debug(TAG, $"Clone {name} into {(target != null ? target.name : "root")}");
            return copy.GetComponent<Element>();
        }
        #endregion

        #region Click
        public void AddOnClick(Delegate action) => clicks.Add(action);

        public void OnPointerClick(PointerEventData eventData)
        {
            var selectable = GetComponent<Selectable>();
            // A Selectable that is not active swallows the tap, so neither the handlers nor the
            // href run.
            if (selectable != null && !selectable.IsActive()) return;
            // Iterates over a copy so a handler may add clicks. Each entry must be a Func<Task> or
            // an Action; any other delegate fails the cast.
            foreach (var click in clicks.ToArray())
            {
                // Async handlers are not awaited; the next handler and the href start without
                // waiting for them.
                if (click is Func<Task> asyncClick) asyncClick().ContinueLogException();
                else ((Action)click)();
            }
            var href = GetAttributeOrNull("href");
            if (!href.IsEmpty()) Href(href).ContinueLogException();
        }

        /// <summary>Whether an overload's parameters take the href's arguments: "this" an element, any other a text converted.</summary>
        bool Takes(ParameterInfo[] parameters, string[] args) =>
            parameters.Length == args.Length && parameters.Select((p, i) => args[i] == "this" ? p.ParameterType.IsInstanceOfType(this) : typeof(IConvertible).IsAssignableFrom(p.ParameterType)).All(ok => ok);

        /// <summary>Runs an href: "Method(args)" calls it on the nearest script above (the overload that takes them); anything else is a URI to go to.</summary>
        public async Task Href(string href)
        {
            var open = href.IndexOf('(');
            // The method form needs at least one character before '(', a closing ')' at the end
            // and no '/', so a path with parentheses still goes to the navigator. For example,
            // "Open(this, 2)" gives method Open with args ["this", "2"].
            if (open > 0 && href[href.Length - 1] == ')' && !href.Contains('/'))
            {
                var method = href.Substring(0, open);
                var args = href.Substring(open + 1, href.Length - open - 2).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).ToArray();
                // Searches this object first and then each ancestor. On the nearest object, the
                // first script with a matching public instance method is the one called.
                for (var t = transform; t != null; t = t.parent)
                    foreach (var script in t.GetComponents<MonoBehaviour>())
                    {
                        var info = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == method && Takes(m.GetParameters(), args));
                        if (info == null) continue;
                        // "this" passes the element itself; any other argument is converted to the
                        // parameter's type, so "2" becomes 2 for an int.
                        var values = info.GetParameters().Select((p, i) => args[i] == "this" ? (object)this : System.Convert.ChangeType(args[i], p.ParameterType)).ToArray();
                        // A returned Task is awaited; any other return value is dropped.
                        if (info.Invoke(script, values) is Task task) await task;
                        return;
                    }
                throw new MissingMethodException($"No script above '{name}' has {href}");
            }
            // Anything not in the method form is a URI and needs onNavigate to be set.
            if (onNavigate == null) throw new InvalidOperationException("No navigator for href " + href);
            await onNavigate(href);
        }
        #endregion
    }
}
