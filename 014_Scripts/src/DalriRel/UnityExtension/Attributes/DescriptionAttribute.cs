/*
 * Class attribute holding a description string; `order` sets the inherited `PropertyAttribute`
 * order, and several may stack.
 */
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
public class DescriptionAttribute : PropertyAttribute
{
    public string description;

    public DescriptionAttribute(string description, int order = 0)
    {
        this.description = description;
        this.order = order;
    }
}
