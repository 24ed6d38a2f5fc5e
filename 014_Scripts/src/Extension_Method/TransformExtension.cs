using System.Collections.Generic;
using UnityEngine;

/// <summary>Transform helpers: paths and depth below a root, pose copies and resets, children.</summary>
public static class TransformExtension
{
    /// <summary>The names from below root (the top when none) down to this transform, joined with '/', as Transform.Find takes them.</summary>
    public static string Path(this Transform transform, Transform root = null)
    {
        var names = new List<string>();
        for (var t = transform; t != null && t != root; t = t.parent)
            names.Add(t.name);
        names.Reverse();
        return string.Join("/", names);
    }

    /// <summary>The ancestors from the parent up, root excluded.</summary>
    public static IEnumerable<Transform> GetParents(this Transform transform, Transform root)
    {
        for (var t = transform.parent; t != null && t != root; t = t.parent)
            yield return t;
    }

    /// <summary>The children, in order.</summary>
    public static IEnumerable<Transform> GetChildren(this Transform transform)
    {
        for (var i = 0; i < transform.childCount; i++)
            yield return transform.GetChild(i);
    }

    /// <summary>The steps from root down to this transform (a child of root is 1 deep).</summary>
    public static int GetDepth(this Transform transform, Transform root)
    {
        var depth = 0;
        for (var t = transform; t != null && t != root; t = t.parent)
            depth++;
        return depth;
    }

    /// <summary>Copies position, rotation (local, or world when world is set) and local scale to dst.</summary>
    public static void CopyTo(this Transform src, Transform dst, bool world)
    {
        if (world)
        {
            dst.SetPositionAndRotation(src.position, src.rotation);
        }
        else
        {
            dst.localPosition = src.localPosition;
            dst.localRotation = src.localRotation;
        }
        dst.localScale = src.localScale;
    }

    public static void ResetLocal(this Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    public static void SetPositionAndRotation(this Transform transform, Pose pose)
    {
        transform.SetPositionAndRotation(pose.position, pose.rotation);
    }

    public static void DestroyChildrenImmediate(this Transform transform)
    {
        for (var i = transform.childCount - 1; i >= 0; i--)
            Object.DestroyImmediate(transform.GetChild(i).gameObject);
    }

    /// <summary>The rotation's forward direction, length long.</summary>
    public static Vector3 Forward(this Quaternion rotation, float length)
    {
        return rotation * Vector3.forward * length;
    }
}
