// Stand-in for Unity's serializer giving a new script its serialized values: empty strings, arrays, lists and serializable objects where the script left null.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedDefaults
    {
        public static void Fill(object target) => Fill(target, 0);

        static void Fill(object target, int depth)
        {
            // Objects at depths 0 through 7 get their fields filled, and objects created for a
            // depth-7 object are left unfilled; Unity's serializer stops at a depth of 10 instead.
            if (depth > 7) return;
            for (var t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var type = field.FieldType;
                    if (!Cloner.IsCopied(field) || field.GetValue(target) != null || typeof(Object).IsAssignableFrom(type)) continue;
                    object value;
                    if (type == typeof(string)) value = "";
                    else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (type.IsClass && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                        && (type.Assembly != typeof(object).Assembly || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
                    {
                        value = Activator.CreateInstance(type, true);
                        Fill(value, depth + 1);
                    }
                    else continue;
                    field.SetValue(target, value);
                }
        }
    }
}
