// Stand-in for LitJson's JsonIgnore: the marked field or property is neither written nor read.
using System;

namespace LitJson
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonIgnoreAttribute : Attribute { }
}
