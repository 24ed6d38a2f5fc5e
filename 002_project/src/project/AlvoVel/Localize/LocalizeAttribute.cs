/*
 * Marker attribute with no members that can be placed on fields and parameters.
 */
using System;

namespace Seltevel
{
    [AttributeUsage( AttributeTargets.Field | AttributeTargets.Parameter )]
    public class LocalizeAttribute : Attribute { }
}
