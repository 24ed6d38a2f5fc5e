using AlvoVel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElementManagement;
using UnityEngine;

/// <summary>What a selection (the list Select returns) does to all its elements (global: pages use it without importing ElementManagement).</summary>
public static class ElementExtensions
{
    public static void SetAttribute(this IList<Element> elements, string key, object value)
    {
        foreach (var e in elements) e.SetAttribute(key, value);
    }

    /// <summary>The attribute of the first element that has it, or null.</summary>
    public static string GetAttributeOrNull(this IList<Element> elements, string key)
    {
        // The first non-null value in list order wins; an empty string counts as found.
        foreach (var e in elements)
        {
            var value = e.GetAttributeOrNull(key);
            if (value != null) return value;
        }
        return null;
    }

    public static void SetActive(this IList<Element> elements, bool active) => elements.SetGameObjectActive(active);

    public static void SetGameObjectActive(this IList<Element> elements, bool active)
    {
        foreach (var e in elements) e.gameObject.SetActive(active);
    }

    /// <summary>Shows only the element at the index.</summary>
    public static void SetGameObjectActive(this IList<Element> elements, int index)
    {
        // An index outside the list hides every element, for example -1.
        for (int i = 0; i < elements.Count; i++) elements[i].gameObject.SetActive(i == index);
    }

    /// <summary>Sets the element at the index active or not, and the others the other way (a tab, a step of a tutorial).</summary>
    public static void SetGameObjectActive(this IList<Element> elements, int index, bool active)
    {
        // For example, index 1 with active false hides element 1 and shows all others.
        for (int i = 0; i < elements.Count; i++) elements[i].gameObject.SetActive(i == index ? active : !active);
    }

    public static void SetOnClick(this IList<Element> elements, Action onClick)
    {
        // Each call adds another handler; earlier ones stay.
        foreach (var e in elements) e.AddOnClick(onClick);
    }

    public static void SetOnClick(this IList<Element> elements, Func<Task> onClick)
    {
        foreach (var e in elements) e.AddOnClick(onClick);
    }

    public static void SetData(this IList<Element> elements, string key, object value)
    {
        foreach (var e in elements) e.SetData(key, value);
    }

    /// <summary>The component on the first element that has one.</summary>
    public static T GetComponent<T>(this IList<Element> elements)
    {
        // Returns default when no element has the component.
        foreach (var e in elements)
        {
            var component = e.GetComponent<T>();
            if (component != null) return component;
        }
        return default;
    }
}
