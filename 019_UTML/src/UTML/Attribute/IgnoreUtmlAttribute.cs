/*
 * Marks types or members to leave out; WriteValue skips any value whose type carries it.
 */
using System;

namespace UTML
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreUtmlAttribute : Attribute
    {
    }
}
