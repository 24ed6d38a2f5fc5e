/*
 * Extension methods that let a Component stand in for its GameObject: get or add a component, list
 * the components in its children, destroy it, and switch its direct children on or off.
 */
using AlvoVel;
using UnityEngine;

public static class ComponentExtension
{
    public static T GetComponentOrAdd<T>(this Component component) where T : Component
    {
        return component.gameObject.GetComponentOrAdd<T>();
    }

    /// <summary>The components in the object and its children, in a pooled list to dispose.</summary>
    public static PList<T> GetComponentsInChildrenList<T>(this GameObject go, bool includeInactive)
    {
        return go.GetComponentsInChildren<T>(includeInactive).ToPList();
    }

    public static PList<T> GetComponentsInChildrenList<T>(this Component component, bool includeInactive)
    {
        return component.gameObject.GetComponentsInChildrenList<T>(includeInactive);
    }

    public static void Destroy(this GameObject go)
    {
        // Object.Destroy takes effect at the end of the current frame, so the object can still be
        // reached until then.
        Object.Destroy(go);
    }

    public static void Destroy(this Component component)
    {
        Object.Destroy(component);
    }

    public static void SetActiveChildren(this GameObject go, bool active)
    {
        // Enumerating a Transform yields only its direct children, so deeper descendants and the
        // object itself keep their active state.
        foreach (Transform child in go.transform) child.gameObject.SetActive(active);
    }
}
