/*
 * Attribute that holds settings for an inspector button on a method or field: the method name to
 * call, a label, a group, play-only mode and an optional visibility method. `CanVisible` decides
 * visibility by calling a named bool method on the selected objects, and caches that lookup on the
 * attribute.
 */
using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field,
                Inherited = true, AllowMultiple = false)]
public class ButtonAttribute : PropertyAttribute
{
    public bool enable = true;
    public bool drawAfter = false;
    public string labelName;
    public string methodName;
    public bool playOnly;
    public int space;
    public string group;
    public MethodInfo m;

    public bool useRecord;

    public string visibleFunc;
    private MethodInfo visibleFuncMethod;

    public ButtonAttribute(string labelName = null, string methodName = null, bool playOnly = false, string group = "", bool useRecord = false, string visibleFunc = null)
    {
        this.methodName = methodName;
        // An empty or null label falls back to the method name, so both can end up null.
        this.labelName = string.IsNullOrEmpty(labelName) ? methodName : labelName;
        this.playOnly = playOnly;
        this.group = group;
        this.useRecord = useRecord;
        this.visibleFunc = visibleFunc;
    }

    /// <summary>
    /// True while the application is playing; in edit mode it is true only when `playOnly` is
    /// false.
    /// </summary>
    public bool shouldDraw { get { return !playOnly || Application.isPlaying; } }
    public MethodInfo GetMethod(object o)
    {
        // Looks up a public method by name on the object's runtime type; an overloaded name makes
        // `Type.GetMethod` throw.
        return o.GetType().GetMethod(methodName);
    }
    public bool CanVisible(Object[] targets)
    {
        if (visibleFunc.IsEmpty())
            return true;

        if (visibleFuncMethod == null)
        {
            // The method is found on the first target's type and cached, so every later call
            // reuses that lookup for all targets.
            var type = targets[0].GetType();
            visibleFuncMethod = type.GetMethod(visibleFunc, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (visibleFuncMethod == null)
            {
                Debug.LogError("Not found Button via visibleFunc", targets[0]);
                return false;
            }
        }
        var result = true;
        // The result is an AND over the targets and stops at the first false. The method must
        // return bool, or the cast throws.
        foreach(var target in targets)
        {
            result &= (bool)visibleFuncMethod.Invoke(target, null);
            if (result == false)
                break;
        }
        return result;
    }
}
