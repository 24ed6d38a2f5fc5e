/*
 * Declares the contract shared by every kind of reflected member, letting callers read and write
 * values the same way whether they come from a field, a property or a list element.
 */
using AlvoVel;
using System;
using System.Reflection;

namespace UTML
{
    public interface ParsedMember
    {
        object DefaultValue { get; set; }
        MemberInfo MemberInfo { get; set; }
        bool IsAttribute { get; set; }
        string Name { get; set; }
        Type ValueType { get; set; }

        object GetValue(object instance);
        void SetValue(object instance, object value);
    }
}
