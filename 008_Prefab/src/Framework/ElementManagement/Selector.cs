/*
 * Finds the Element components under a transform that match a selector query. Parse splits the
 * query into Steps. Select checks each element against the last step, then climbs its Element
 * ancestors to match the earlier steps from right to left, and adds each match to a pooled PList.
 */
using AlvoVel;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ElementManagement
{
    /// <summary>
    /// The selector language: "#id", ".class", "tag" (the object's name), joined in one step ("btn.active#ok"),
    /// steps separated by spaces meaning descendant. Hidden elements are included.
    /// </summary>
    internal static class Selector
    {
        struct Step
        {
            public string id;
            public string tag;
            public List<string> classes;

            public bool Match(Element e) => (id == null || e.Id == id) && (tag == null || e.name == tag) && classes.All(e.HasClassName);
        }

        static Step[] Parse(string query)
        {
            return query.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(part =>
            {
                var step = new Step() { classes = new List<string>() };
                int i = 0;
                while (i < part.Length)
                {
                    // A part that does not start with '#' or '.' starts with a tag, so
                    // "btn.active#ok" gives tag btn, class active and id ok.
                    char kind = part[i] == '#' || part[i] == '.' ? part[i++] : ' ';
                    int end = part.IndexOfAny(new[] { '#', '.' }, i);
                    if (end < 0) end = part.Length;
                    var word = part.Substring(i, end - i);
                    if (kind == '#') step.id = word;
                    else if (kind == '.') step.classes.Add(word);
                    else step.tag = word;
                    i = end;
                }
                return step;
            }).ToArray();
        }

        public static PList<T> Select<T>(Element scope, string query) => Select<T>(scope.Container, query, scope);

        /// <summary>The elements under root (but exclude) matching the query, in tree order.</summary>
        public static PList<T> Select<T>(Transform root, string query, Element exclude = null)
        {
            var steps = Parse(query);
            var result = PList.Take<T>();
            // An empty or all-blank query yields an empty list.
            if (steps.Length == 0) return result;
            foreach (var e in root.GetComponentsInChildren<Element>(true))
            {
                if (e == exclude || !steps[steps.Length - 1].Match(e)) continue;
                int s = steps.Length - 2;
                // Ancestors are matched greedily: each one that fits the current step uses it up,
                // so "a b" matches a b anywhere under an a, not only as a direct child.
                for (var p = Ancestor(e, root); s >= 0 && p != null; p = Ancestor(p, root))
                    if (steps[s].Match(p)) s--;
                if (s >= 0) continue;
                // For Element or IElement the element itself is cast; otherwise GetComponent<T>
                // supplies the item, and elements without one are skipped.
                var item = typeof(T) == typeof(Element) || typeof(T) == typeof(IElement) ? (T)(object)e : e.GetComponent<T>();
                if (item != null) result.Add(item);
            }
            return result;
        }

        static Element Ancestor(Element e, Transform root)
        {
            // The walk stops at root, so root's own Element counts as an ancestor but nothing
            // above it does; the result is null when no Element is found.
            for (var t = e.transform.parent; t != null && t != root.parent; t = t.parent)
            {
                var found = t.GetComponent<Element>();
                if (found != null) return found;
                if (t == root) break;
            }
            return null;
        }
    }
}
