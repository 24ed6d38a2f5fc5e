/*
 * Acts as a placeholder that is replaced at runtime by a prefab loaded from Resources or
 * Addressables through IncludePrefabManager. Awake starts the load and records the source and
 * path, so a repeated LoadAsset call does not request the same asset twice. OnLoadCallback creates
 * the instance in the placeholder's place with the same layout. It applies the serialized id,
 * class names and attributes to the instance's Element, moves the placeholder's children into it
 * and destroys the placeholder. ElementContextBehaviour is told of a request before loading and of
 * a response after every callback.
 */
using ElementManagement;
using AlvoVel;
using System;
using UnityEngine;

namespace Seltevel
{
    [ExecuteInEditMode]
    [AddComponentMenu("IncludePrefab/Prefab", 10)]
    public class IncludePrefab : SMonoBehaviour
    {
        private const string TAG = "IncludePrefab";

        [SerializeField]
        [ToggleEnum]
        private IncludePrefabSource m_Source;
        [SerializeField]
        private string m_Path;
        [SerializeField]
        private string m_Id;
        [SerializeField]
        private string[] m_AddedClassNames;
        [SerializeField]
        private AttributeItem[] m_Attributes;
        [SerializeField]
        private bool m_ShowChildren;

        [NonSerialized]
        private IncludePrefabSource loadedSource;
        [NonSerialized]
        private string loadedPath;

        /// <summary>
        /// Unity's object truth test makes a destroyed or missing instance count as not loaded, so
        /// changing the path or source, or losing the instance, allows a new load.
        /// </summary>
        public bool IsLoad => loadedPath == m_Path && !m_Path.IsNullOrWhiteSpace() && loadedSource == m_Source && inst;
        /// <summary>
        /// 来源GameObject
        /// </summary>
        public GameObject Origin => origin;

        private Element elem;
        /// <summary>
        /// 标签
        /// </summary>
        public Element Element => elem;

        private GameObject inst;
        private GameObject origin;

        #region "Properites"
        /// <summary>
        /// 文件来源类型
        /// </summary>
        public IncludePrefabSource Source
        {
            get { return m_Source; }
            set { m_Source = value; }
        }
        /// <summary>
        /// 文件路径
        /// </summary>
        public string Path
        {
            get { return m_Path; }
            set { m_Path = value; }
        }
        #endregion

        private void Awake()
        {
            LoadAsset();
        }
        /// <summary>
        /// 加载Asset
        /// </summary>
        public void LoadAsset()
        {
            if (IsLoad) return;
            // The path and source are stored before the request so that IsLoad stops a second call
            // while the first is still pending.
            loadedPath = m_Path;
            loadedSource = m_Source;

            // Objects that are not in a valid scene, such as prefab assets, start no load.
            if (gameObject.scene.IsValid())
            {
                ElementContextBehaviour.AddCurrentRequest(this);
                IncludePrefabManager.main.LoadAsync(m_Source, m_Path, this);
            }
        }
        public void OnLoadCallback(UnityEngine.GameObject result)
        {
            if (result != null)
            {
                // A second callback with the same prefab is ignored once an Element exists.
                if (elem == null || origin != result)
                {
                    origin = result;
                    inst = UnityEngine.GameObject.Instantiate(result, transform.parent);

                    // The sibling index puts the instance at the placeholder's place among its
                    // siblings, so layout and draw order match.
                    inst.transform.SetSiblingIndex(transform.GetSiblingIndex());
                    inst.transform.position = transform.position;
                    inst.transform.rotation = transform.rotation;
                    inst.transform.localScale = transform.localScale;

                    // UI placeholders also pass their anchors, pivot and size, since position
                    // alone does not place a RectTransform inside its parent.
                    if (inst.transform is RectTransform inst_rect && transform is RectTransform self_rect)
                    {
                        inst_rect.pivot = self_rect.pivot;
                        inst_rect.anchorMin = self_rect.anchorMin;
                        inst_rect.anchorMax = self_rect.anchorMax;
                        inst_rect.anchoredPosition = self_rect.anchoredPosition;
                        inst_rect.sizeDelta = self_rect.sizeDelta;
                    }

                    PrepareElement(inst);

                    Transform context = elem != null ? elem.Container : inst.transform;
                    if (context == null) context = elem.transform;
                    // Index 0 is always taken because each SetParent removes that child from this
                    // transform; passing true keeps each child's world position.
                    while (transform.childCount != 0)
                    {
                        transform.GetChild(0).SetParent(context, true);
                    }

                    // Destroying the whole placeholder object leaves only the instance in the
                    // hierarchy.
                    Destroy(gameObject);
                }
            }
            else
            {
                DestroyChildren();
                SLog.Error(TAG, $"Can't load path ({m_Source}/{m_Path})");
                // On failure only this component is removed, and the placeholder object stays in
                // the scene.
                Destroy(this);
            }
            ElementContextBehaviour.AddCurrentResponse(this);
        }
        /// <summary>
        /// An instance without an Element is left unchanged; otherwise the id, then the class names
        /// in array order, then each key/value pair are set before Apply.
        /// </summary>
        private void PrepareElement(GameObject inst)
        {
            elem = inst.GetComponent<Element>();
            if (elem != null)
            {
                elem.Id = m_Id;
                if (m_AddedClassNames != null)
                {
                    foreach (string className in m_AddedClassNames)
                    {
                        elem.AddClassName(className);
                    }
                }
                if (m_Attributes != null)
                {
                    for (int i = 0, n = m_Attributes.Length; i < n; i++)
                    {
                        AttributeItem attr = m_Attributes[i];
                        elem.SetAttribute(attr.key, attr.value);
                    }
                }

                elem.Apply();
            }
        }
        /// <summary>
        /// Only children marked with an IncludeParent that points back to this component are
        /// destroyed; other children are left in place.
        /// </summary>
        private void DestroyChildren()
        {
            for (int i = 0, n = transform.childCount; i < n; i++)
            {
                Transform child = transform.GetChild(i);
                IncludeParent includeParent = child.GetComponent<IncludeParent>();
                if (includeParent != null && includeParent.parent == this)
                {
                    includeParent.gameObject.Destroy();
                }
            }
        }

        /// <summary>
        /// Nothing happens before a load has set the Element.
        /// </summary>
        public void SetAttribute(string key, string value)
        {
            elem?.SetAttribute(key, value);
        }
        public void DestroyAttribute(string key)
        {
            if (elem != null)
                if (elem.HasAttribute(key)) elem?.RemoveAttribute(key);
        }

        /// <summary>
        /// Serializable key/value pair used to fill the Element's attributes in the inspector.
        /// </summary>
        [Serializable]
        public class AttributeItem
        {
            public string key;
            public string value;
        }

        /// <summary>
        /// Marks a child object as belonging to a given IncludePrefab, which DestroyChildren relies
        /// on.
        /// </summary>
        private class IncludeParent : SMonoBehaviour
        {
            public IncludePrefab parent;
        }
    }
}
