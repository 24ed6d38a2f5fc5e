// Stand-in for UnityEngine.Scripting.PreserveAttribute: the code stripper's keep mark.
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute { }
}
