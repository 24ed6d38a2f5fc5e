// Stand-in for Unity's Instantiate: a deep copy of an object tree by Unity's serialization rules, references inside the tree remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        public static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var root = CreateTree(go, map);
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            root.name = go.name + "(Clone)";
            if (parent != null)
            {
                var t = root.m_Transform;
                Vector3 position = go.transform.position;
                Quaternion rotation = go.transform.rotation;
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                if (worldPositionStays) { t.position = position; t.rotation = rotation; }
            }
            Register(root);
            if (root.activeInHierarchy) EngineHost.HierarchyActiveChanged(root, true);
            return map[original];
        }

        static GameObject CreateTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source);
            map[source] = copy;
            foreach (var component in source.m_Components)
            {
                if (!component) continue;
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                EngineHost.Attach(copy, clone);
                map[component] = clone;
            }
            foreach (var child in source.m_Transform.m_Children)
            {
                var childCopy = CreateTree(child.gameObject, map);
                childCopy.m_Transform.m_Parent = copy.m_Transform;
                copy.m_Transform.m_Children.Add(childCopy.m_Transform);
            }
            return copy;
        }

        static void Register(GameObject go)
        {
            EngineHost.Register(go);
            foreach (var c in go.m_Components)
                if (c is MonoBehaviour b) EngineHost.AddBehaviour(b);
            foreach (var child in go.m_Transform.m_Children) Register(child.gameObject);
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        /// <summary>Unity copies a script's public and [SerializeField] fields of serializable types; the engine's own components keep all their state.</summary>
        internal static bool IsCopied(FieldInfo field)
        {
            if (field.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(field.FieldType)) return false;
            if (field.DeclaringType.Assembly == s_Engine) return field.DeclaringType != typeof(Object) || field.Name == "m_Name";
            return !field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField))) && IsSerializable(field.FieldType);
        }

        static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(type.GetGenericArguments()[0]);
            return type.IsSerializable && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var field in AllFields(source.GetType()))
                if (IsCopied(field)) field.SetValue(target, CopyValue(field.GetValue(source), field.FieldType, map));
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null string comes back as an empty string, as in Unity; every other null stays
                // null here, while Unity's serialization gives empty arrays and lists and a new
                // instance of a serializable class.
                case null:
                    if (type == typeof(string)) return "";
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), array.GetType().GetElementType(), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var elementType = value.GetType().GetGenericArguments()[0];
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, elementType, map));
                    return listCopy;
            }
            var valueType = value.GetType();
            if (valueType.IsPrimitive || valueType.IsEnum || (valueType.IsValueType && valueType.Assembly == s_Engine)) return value;
            if (!IsSerializable(valueType)) return value;
            var copy = Activator.CreateInstance(valueType, true);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
