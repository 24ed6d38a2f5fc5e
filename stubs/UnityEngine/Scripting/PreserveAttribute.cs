// Stand-in for UnityEngine.Scripting.PreserveAttribute: keeps a member from code stripping, which the stand-in does not do.
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute { }
}
