/*
 * Field attribute with no data, usable only as a marker.
 */
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class ToggleEnumAttribute : PropertyAttribute
{

}
