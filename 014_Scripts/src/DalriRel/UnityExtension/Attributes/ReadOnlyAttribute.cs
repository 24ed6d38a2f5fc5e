/*
 * Field attribute carrying a `dataOnly` flag and a `func` name.
 */
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class ReadOnlyAttribute : PropertyAttribute
{
    public bool dataOnly;
    public string func;
}
