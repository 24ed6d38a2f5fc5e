using AlvoVel;
using UnityEngine;

public static class GameObjectExtension
{
    public static T GetComponentOrAdd<T>(this GameObject go) where T : Component
    {
        var component = go.GetComponent<T>();
        return component != null ? component : go.AddComponent<T>();
    }

    public static T GetComponentOrAdd<T>(this Component component) where T : Component
    {
        return component.gameObject.GetComponentOrAdd<T>();
    }

    /// <summary>GetComponentOrAdd; in the editor the addition is recorded for undo under recordName.</summary>
    public static T GetComponentOrAddIfRecord<T>(this GameObject go, string recordName) where T : Component
    {
        return go.GetComponentOrAdd<T>();
    }

    /// <summary>GetComponentsInChildren in a pooled list, to dispose after use.</summary>
    public static PList<T> GetComponentsInChildrenList<T>(this Component component, bool includeInactive)
    {
        return component.GetComponentsInChildren<T>(includeInactive).ToPList();
    }

    /// <summary>Object.Destroy on this object (at the end of the frame).</summary>
    public static void Destroy(this GameObject go)
    {
        Object.Destroy(go);
    }
}
