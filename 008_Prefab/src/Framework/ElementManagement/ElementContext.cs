using AlvoVel;
using Seltevel;
using System.Collections.Generic;
using UnityEngine;

namespace ElementManagement
{
    /// <summary>
    /// The elements of one page (or any subtree): selectors run over all of them, shown or hidden.
    /// </summary>
    public class ElementContext
    {
        readonly Transform root;

        public ElementContext(Transform root) { this.root = root; }

        public PList<Element> Select(string query) => Select<Element>(query);
        public PList<T> Select<T>(string query) => Select<T>(query, null);
        /// <summary>Elements matching the query under the scope element, or anywhere in the context when it is null.</summary>
        public PList<T> Select<T>(string query, Element scope) => scope != null ? scope.Select<T>(query) : Selector.Select<T>(root, query);
        public Element SelectFirst(string query) => SelectFirst<Element>(query);
        public T SelectFirst<T>(string query)
        {
            using (var list = Select<T>(query)) return list.Count > 0 ? list[0] : default;
        }
    }

    /// <summary>
    /// Holds a page's ElementContext. The "current" context is the one whose includes are loading: IncludePrefab
    /// reports its request to it, and its response to the context that took the request.
    /// </summary>
    public class ElementContextBehaviour : SMonoBehaviour
    {
        /// <summary>
        /// Only one context is current at a time; the last SetCurrent wins.
        /// </summary>
        static ElementContextBehaviour current;
        static readonly Dictionary<IncludePrefab, ElementContextBehaviour> requests = new Dictionary<IncludePrefab, ElementContextBehaviour>();
        readonly HashSet<IncludePrefab> pending = new HashSet<IncludePrefab>();
        ElementContext context;

        /// <summary>
        /// Created on first use, rooted at this object.
        /// </summary>
        public ElementContext Context => context ?? (context = new ElementContext(transform));
        /// <summary>Whether includes requested in this context are still loading.</summary>
        public bool IsIncluding => pending.Count > 0;

        public void SetCurrent() => current = this;

        /// <summary>Loads every include under this context now.</summary>
        public void IncludeAllElements()
        {
            // Made current first, so any request reported while these includes load is counted
            // against this context.
            SetCurrent();
            foreach (var include in GetComponentsInChildren<IncludePrefab>(true)) include.LoadAsset();
        }

        public static void AddCurrentRequest(IncludePrefab include)
        {
            // With no current context, the request is not tracked and its response later does
            // nothing.
            if (current is null) return;
            // A re-requested include moves to the new current context, so it is pending in only
            // one place.
            if (requests.TryGetValue(include, out var before)) before.pending.Remove(include);
            requests[include] = current;
            current.pending.Add(include);
        }
        public static void AddCurrentResponse(IncludePrefab include)
        {
            // A response for an untracked include changes nothing.
            if (requests.Remove(include, out var context)) context.pending.Remove(include);
        }
    }
}
