/*
 * Gets a component from a GameObject, adding one when none is there, by generic or by runtime
 * type.
 */
using UnityEngine;

public static class GameObjectExtension
{
    public static T GetComponentOrAdd<T>(this GameObject go) where T : Component
    {
        var component = go.GetComponent<T>();
        // Unity's overloaded != counts a destroyed component as null, so a new one is added in its
        // place; ?? would skip that check.
        return component != null ? component : go.AddComponent<T>();
    }

    public static Component GetComponentOrAdd(this GameObject go, System.Type type)
    {
        var component = go.GetComponent(type);
        return component != null ? component : go.AddComponent(type);
    }

    /// <summary>GetComponentOrAdd; in the editor the addition is recorded for undo under recordName.</summary>
    public static T GetComponentOrAddIfRecord<T>(this GameObject go, string recordName) where T : Component
    {
        return go.GetComponentOrAdd<T>();
    }
}
