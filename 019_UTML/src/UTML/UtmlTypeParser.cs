/*
 * Builds and caches a reflection description of a type: the fields and properties to be written,
 * each with a default value read from a freshly made instance. GetParsedType first checks
 * Exporters (those types get null), then the ParsedTypes cache, then builds a default object,
 * collects members through ParseVariables and, for most types, ParseProperties, and stores the
 * result. Unity objects get their defaults from a temporary component on one hidden, inactive
 * GameObject that is kept between calls. All of this runs inside a lock on ParsedTypes, so each
 * type is built once even with concurrent callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using UnityEngine;
using AlvoVel;
using Object = UnityEngine.Object;

namespace UTML
{
    public class UtmlTypeParser
    {
        /// <summary>
        /// Types written by their own delegate instead of by member reflection. The lookup is by
        /// exact type, so RectTransform needs an entry of its own even though it derives from
        /// Transform.
        /// </summary>
        public static Dictionary<Type, Action<System.Xml.XmlWriter, object>> Exporters = new Dictionary<Type, Action<System.Xml.XmlWriter, object>>();
        /// <summary>
        /// Member names to leave out, keyed by exact type; subclasses do not inherit an entry.
        /// Names are matched against raw field names and property names.
        /// </summary>
        public static Dictionary<Type, List<string>> SkipVariables = new Dictionary<Type, List<string>>();
        /// <summary>
        /// Cache of finished descriptions. In this class it is only read and written while its own
        /// lock is held.
        /// </summary>
        public static Dictionary<Type, ParsedType> ParsedTypes = new Dictionary<Type, ParsedType>();

        /// <summary>
        /// Hosts the temporary components whose values become defaults. Unity's overloaded == makes
        /// a destroyed host compare equal to null, so it is then found again or recreated.
        /// </summary>
        private static GameObject valueGenerator;
        /// <summary>
        /// One list shared by every type with no skip entry, so it has to stay empty.
        /// </summary>
        private static List<string> emptySkipVariables = new List<string>();

        static UtmlTypeParser()
        {
            {
                var sb = new System.Text.StringBuilder();
                // Writes a "Transform" element whose data attributes hold the local position,
                // rotation and scale.
                Exporters.Add(typeof(Transform), (writer, component) =>
                {
                    var trans = (Transform)component;
                    writer.WriteStartElement("Transform");
                    writer.WriteAttributeData(sb, "localPosition", trans.localPosition);
                    writer.WriteAttributeData(sb, "localEulerAngles", trans.localEulerAngles);
                    writer.WriteAttributeData(sb, "localScale", trans.localScale);

                    writer.WriteEndElement();
                });

                // anchoredPosition3D is written rather than anchoredPosition, so the z offset is
                // kept as well.
                Exporters.Add(typeof(RectTransform), (writer, component) =>
                {
                    var rtrans = (RectTransform)component;
                    writer.WriteStartElement("RectTransform");
                    writer.WriteAttributeData(sb, "anchorMin", rtrans.anchorMin);
                    writer.WriteAttributeData(sb, "anchorMax", rtrans.anchorMax);
                    writer.WriteAttributeData(sb, "anchoredPosition3D", rtrans.anchoredPosition3D);
                    writer.WriteAttributeData(sb, "sizeDelta", rtrans.sizeDelta);
                    writer.WriteAttributeData(sb, "pivot", rtrans.pivot);
                    writer.WriteAttributeData(sb, "localEulerAngles", rtrans.localEulerAngles);
                    writer.WriteAttributeData(sb, "localScale", rtrans.localScale);

                    writer.WriteEndElement();
                });

            }

            // In Unity, reading mesh, material or materials through these properties makes a
            // per-object copy, so they are never read here.
            SkipVariables[typeof(MeshFilter)] = new List<string>() { "mesh" };
            SkipVariables[typeof(MeshRenderer)] = new List<string>() { "material", "materials" };
            SkipVariables[typeof(SkinnedMeshRenderer)] = new List<string>() { "material", "materials" };

        }

        /// <summary>
        /// Carries the type being parsed into the helpers by ref.
        /// </summary>
        struct ParseGroup
        {
            public Type type;
        }

        /// <summary>
        /// Working state shared by ParseVariables, ParseProperties and ParseProperty for one type:
        /// the skip names, the collected members, and the instance to read defaults from. That
        /// instance is null if none could be made.
        /// </summary>
        struct ParseMembersData
        {
            public List<string> skip;
            public List<ParsedMember> members;
            public object defaultObject;
        }

        public static ParsedType GetParsedType(Type type)
        {
            var g = new ParseGroup();
            g.type = type;

            var data = new ParseMembersData();

            lock (ParsedTypes)
            {
                try
                {
                    // This check comes before the cache lookup, so a type added to Exporters later
                    // returns null even if a description of it is already cached.
                    if (Exporters.ContainsKey(g.type))
                    {
                        return null;
                    }

                    ParsedType parsedType;
                    if (ParsedTypes.TryGetValue(g.type, out parsedType))
                    {
                        return parsedType;
                    }

                    parsedType = new ParsedType();
                    parsedType.Name = g.type.FullName;
                    parsedType.Type = g.type;

                    // TryGetValue leaves skip null when the type has no entry, hence the fallback
                    // to the shared empty list.
                    if (!SkipVariables.TryGetValue(g.type, out data.skip))
                    {
                        data.skip = emptySkipVariables;
                    }

                    data.defaultObject = null;

                    bool isComponent = false;

                    // Unity objects cannot be made with a constructor, so their defaults come from
                    // a live object attached to the hidden host.
                    if (g.type.IsSubclassOf(typeof(Object)))
                    {
                        if (valueGenerator == null)
                        {
                            valueGenerator = GameObject.Find("UtmlMapperDefaultValueCreator");
                            if (valueGenerator == null)
                            {
                                valueGenerator = new GameObject("UtmlMapperDefaultValueCreator");
                                // While the host is inactive, MonoBehaviours added to it are not
                                // awakened or enabled.
                                valueGenerator.SetActive(false);
                                // DontDestroyOnLoad is only allowed in play mode; in the editor
                                // the hide flags alone keep the host.
                                if (Application.isPlaying)
                                    GameObject.DontDestroyOnLoad(valueGenerator);
                                valueGenerator.hideFlags = HideFlags.HideAndDontSave;
                            }
                        }

                        // GameObject and Transform cannot be added as components, so the host
                        // itself or its transform gives their defaults.
                        if (g.type == typeof(GameObject))
                            data.defaultObject = valueGenerator;
                        else if (g.type == typeof(Transform))
                            data.defaultObject = valueGenerator.transform;
                        else
                        {
                            // Any other Unity type is added as a component. isComponent marks it
                            // to be destroyed once its defaults have been read.
                            data.defaultObject = valueGenerator.AddComponent(g.type);
                            isComponent = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Types without a public parameterless constructor throw here, and the
                            // exception is swallowed. defaultObject stays null, so members fall
                            // back to zero values for value types and null otherwise.
                            data.defaultObject = Activator.CreateInstance(g.type);
                        }
                        catch
                        {
                        }
                    }

                    data.members = new List<ParsedMember>();
                    // Value types and MonoBehaviours contribute fields only; every other type
                    // contributes both fields and public properties.
                    if (g.type.IsValueType || g.type.IsSubclassOf(typeof(MonoBehaviour)))
                    {
                        ParseVariables(ref g, ref data);
                    }
                    else
                    {
                        ParseVariables(ref g, ref data);
                        ParseProperties(ref g, ref data);
                    }

                    // A property can be added twice: once through field pairing and again by
                    // ParseProperties. For example, field m_Color is paired with property color,
                    // then ParseProperties adds color again. GroupBy keeps the first entry for
                    // each member in first-seen order, so fields come before properties.
                    parsedType.Variables = data.members.GroupBy(m => m.MemberInfo).Select(group => group.First()).ToArray();

                    if (isComponent)
                    {
                        // Destroyed at once so the shared host does not collect components from
                        // one call to the next.
                        GameObject.DestroyImmediate((Component)data.defaultObject);
                    }

                    // Stored only after a successful build; a failing type is attempted again on
                    // the next call.
                    ParsedTypes[g.type] = parsedType;

                    return parsedType;
                }
                catch (Exception e)
                {
                    // Logged through Unity before being thrown on to the caller, so the failure
                    // also shows in the console.
                    Debug.LogException(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// GetFields does not return private fields of base classes, so each base type adds its
        /// own. A field is dropped if it is generated code, marked IgnoreUtml or NonSerialized,
        /// neither public nor marked SerializeField, declared on Component or Object, or a
        /// dictionary. A field named m_X or _X is first offered to a matching public property; if
        /// that property is accepted, the property replaces the field.
        /// </summary>
        private static void ParseVariables(ref ParseGroup g, ref ParseMembersData data)
        {
            var fieldInfos = g.type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.SetField).ToList();
            for (var baseType = g.type.BaseType; baseType != null; baseType = baseType.BaseType)
                fieldInfos.AddRange(baseType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.IsPrivate));

            foreach (var field in fieldInfos)
            {
                if (field.GetCustomAttribute<System.CodeDom.Compiler.GeneratedCodeAttribute>() != null)
                {
                    continue;
                }
                if (field.GetCustomAttribute<IgnoreUtmlAttribute>() != null)
                {
                    continue;
                }
                if (field.GetCustomAttribute<NonSerializedAttribute>() != null)
                {
                    continue;
                }
                // Follows Unity's serialization rule: a field counts only if it is public or
                // marked SerializeField.
                if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                {
                    continue;
                }

                var declaringType = field.DeclaringType;
                if (declaringType == typeof(Component) || declaringType == typeof(Object))
                {
                    continue;
                }
                if (typeof(IDictionary).IsAssignableFrom(field.FieldType))
                {
                    continue;
                }

                string propName = null;
                if (field.Name.StartsWith("m_"))
                {
                    propName = field.Name.Substring(2);
                }
                else if (field.Name.StartsWith("_"))
                {
                    propName = field.Name.Substring(1);
                }

                if (propName != null)
                {
                    // For m_Color the name "Color" is tried first, then "color" with its first
                    // letter lowered.
                    var prop = g.type.GetProperty(propName, BindingFlags.Public | BindingFlags.Instance);
                    if (prop == null)
                        prop = g.type.GetProperty((propName.Substring(0, 1).ToLower())+(propName.Substring(1)), BindingFlags.Public | BindingFlags.Instance);

                    // If the property exists but ParseProperty rejects it, for example because it
                    // is read-only, the field itself is kept.
                    if (prop != null && ParseProperty(prop, ref data))
                    {
                        continue;
                    }
                }

                // Only the raw field name is checked here, such as "m_Mesh"; the property name was
                // already checked inside ParseProperty.
                if (data.skip.Contains(field.Name))
                {
                    continue;
                }

                data.members.Add(new ParsedField(field, data.defaultObject));
            }
        }

        /// <summary>
        /// Offers every public instance property to ParseProperty; whether each one is accepted
        /// makes no difference here.
        /// </summary>
        private static void ParseProperties(ref ParseGroup g, ref ParseMembersData data)
        {
            var properties = g.type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
            foreach (var property in properties)
            {
                ParseProperty(property, ref data);
            }
        }

        /// <summary>
        /// Returns true once the property passes every filter. It still returns true if building
        /// the ParsedProperty throws, for example when its getter fails on the default object. In
        /// that case the property is logged and dropped, and a paired field is not added either.
        /// </summary>
        private static bool ParseProperty(PropertyInfo prop, ref ParseMembersData data)
        {
            // Only properties with both a getter and a setter can be read back and restored.
            if (!prop.CanRead || !prop.CanWrite)
                return false;

            if (prop.GetCustomAttribute<System.CodeDom.Compiler.GeneratedCodeAttribute>() != null)
            {
                return false;
            }
            if (prop.GetCustomAttribute<IgnoreUtmlAttribute>() != null)
            {
                return false;
            }
            var declaringType = prop.DeclaringType;
            if (declaringType == typeof(Component) || declaringType == typeof(Object))
            {
                return false;
            }
            if (typeof(IDictionary).IsAssignableFrom(prop.PropertyType))
            {
                return false;
            }
            if (data.skip.Contains(prop.Name))
            {
                return false;
            }
            // Indexers need arguments that GetValue is never given here, so they are excluded.
            if (prop.GetIndexParameters().Length != 0)
            {
                return false;
            }

            try
            {
                data.members.Add(new ParsedProperty(prop, data.defaultObject));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return true;
        }
    }

    /// <summary>
    /// The cached description of one type. Variables holds the deduplicated members, fields first.
    /// </summary>
    public class ParsedType
    {
        public ParsedMember[] Variables;
        public string Name;
        public Type Type;
    }

    /// <summary>
    /// Wraps one PropertyInfo. Values go through its getter and setter on whatever instance is
    /// passed in.
    /// </summary>
    public class ParsedProperty : ParsedMember
    {
        public PropertyInfo prop;

        public object DefaultValue { get; set; }
        public MemberInfo MemberInfo { get; set; }
        public bool IsAttribute { get; set; }
        public string Name { get; set; }
        public Type ValueType { get; set; }

        public ParsedProperty(PropertyInfo prop, object defaultObject)
        {
            this.prop = prop;
            this.MemberInfo = prop;

            this.Name = prop.Name;
            this.ValueType = prop.PropertyType;

            // True when the value can be written as attribute text: enums, strings, and types for
            // which ValueConvert reports a converter to string.
            this.IsAttribute = ValueType.IsEnum || ValueType == typeof(string) || ValueConvert.HasConverter(ValueType, typeof(string));

            // The default is read from the default object when there is one. Otherwise only value
            // types get a zero value, such as 0 for int or (0,0,0) for Vector3; IsValueType
            // already covers the primitive and enum checks. Reference types are left null.
            if (defaultObject != null)
            {
                DefaultValue = GetValue(defaultObject);
            }
            else if (ValueType.IsPrimitive || ValueType.IsEnum || ValueType.IsValueType)
            {
                DefaultValue = Activator.CreateInstance(ValueType);
            }
        }

        public object GetValue(object instance)
        {
            return prop.GetValue(instance);
        }

        public void SetValue(object instance, object value)
        {
            prop.SetValue(instance, value);
        }
    }

    /// <summary>
    /// Works exactly like ParsedProperty, but reads and writes the field directly, with no getter
    /// or setter involved.
    /// </summary>
    public class ParsedField : ParsedMember
    {
        public FieldInfo field;

        public object DefaultValue { get; set; }
        public MemberInfo MemberInfo { get; set; }
        public bool IsAttribute { get; set; }
        public string Name { get; set; }
        public Type ValueType { get; set; }

        public ParsedField(FieldInfo field, object defaultObject)
        {
            this.field = field;
            this.MemberInfo = field;

            this.Name = field.Name;
            this.ValueType = field.FieldType;

            this.IsAttribute = ValueType.IsEnum || ValueType == typeof(string) || ValueConvert.HasConverter(ValueType, typeof(string));

            if (defaultObject != null)
            {
                DefaultValue = GetValue(defaultObject);
            }
            else if (ValueType.IsPrimitive || ValueType.IsEnum || ValueType.IsValueType)
            {
                DefaultValue = Activator.CreateInstance(ValueType);
            }
        }

        public object GetValue(object instance)
        {
            return field.GetValue(instance);
        }

        public void SetValue(object instance, object value)
        {
            field.SetValue(instance, value);
        }
    }

    /// <summary>
    /// Describes one element of an array or list, by position, as a member. It has no MemberInfo
    /// and no name, it is never an attribute, and setting any of those three is ignored.
    /// </summary>
    public struct ParsedTempArrayMember : ParsedMember
    {
        public int Index { get; set; }
        public object DefaultValue { get; set; }
        public Type ValueType { get; set; }

        public MemberInfo MemberInfo { get { return null; } set { } }
        public bool IsAttribute { get { return false; } set { } }
        public string Name { get { return null; } set { } }

        public ParsedTempArrayMember(int index, object defaultValue, Type valueType)
        {
            Index = index;
            DefaultValue = defaultValue;
            ValueType = valueType;
        }

        /// <summary>
        /// The instance must implement IList; an index outside the list throws from the list's own
        /// indexer.
        /// </summary>
        public object GetValue(object instance)
        {
            return ((IList)instance)[Index]; // an array's or a list's item
        }

        public void SetValue(object instance, object value)
        {
            ((IList)instance)[Index] = value;
        }
    }
}
