using System.Text;
using System.Xml;
using AlvoVel;
using System.IO;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace UTML
{
    public class UtmlMapperInstancer
    {
        #region Object

        const string k_Id = "id";
        const string k_Src = "src";
        const string k_Value = "value";

        /// <summary>
        /// Prefix that GetUnityObjectValue puts before a UtmlElement id when it writes a reference.
        /// </summary>
        const string k_SchemeId = "id://";
        const string k_SchemeAddressable = "addr://";

        const string k_Component = "Component";
        const string k_Type = "type";

        const string k_Object = "Object";

        const string k_ObjectName = "name";
        const string k_ObjectLayer = "layer";
        const string k_ObjectActive = "active";
        const string k_ObjectTag = "tag";

        /// <summary>
        /// Tag of a new GameObject; WriteElement omits the tag when it equals this, so the default
        /// survives a round trip.
        /// </summary>
        const string k_Untagged = "Untagged";

        #endregion

        #region Value

        /// <summary>
        /// Resolves an absolute src URI into an object, given the member being loaded and the
        /// object that holds it. Its result becomes the member's value. It must be set before
        /// loading any Unity object member with a src, because calling a null delegate throws;
        /// LoadObject catches that per member and logs it.
        /// </summary>
        public Func<Uri, ParsedMember, object, UObject> GetUnityObject;

        #endregion

        /// <summary>
        /// With no go given, a new GameObject is created, and the first Object element is applied
        /// to it rather than to a fresh child. XmlDocument drops indentation whitespace by default,
        /// so FirstChild is the root's first element as ToUtml writes it.
        /// </summary>
        public GameObject ToObject(string xml, GameObject go = null)
        {

            if (go == null)
                go = new GameObject();

            var doc = new XmlDocument();
            doc.LoadXml(xml);

            var parent = go != null && go.transform.parent != null
                ? go.transform.parent.gameObject : null;
            var restart = false;
            // Nothing on the load path shown here sets restart, so the second pass runs only if a
            // call sets it.
            LoadElement(doc.DocumentElement.FirstChild, parent, go, ref restart);
            // restart
            if (restart)
            {
                LoadElement(doc.DocumentElement.FirstChild, parent, go, ref restart);
            }

            return go;
        }

        /// <summary>
        /// Dispatches on the element name. Object and Component elements load into target when one
        /// is given; otherwise they create or find their object under parent. The type checks on
        /// parent and target make a mismatched call fail with the offending XML in the message.
        /// </summary>
        void LoadElement(XmlNode elem, object parent, object target, ref bool restart)
        {
            var elemAttrs = elem as XmlElement;
            if (elem.Name == k_Object)
            {
                var parentGO = parent as GameObject;
                if (parent != null && parentGO == null) throw new InvalidDataException("Can't load parent. '" + elem.OuterXml + "'");
                var targetGO = target as GameObject;
                if (target != null && targetGO == null) throw new InvalidDataException("Can't load target. '" + elem.OuterXml + "'");

                if (targetGO == null)
                {
                    target = targetGO = new GameObject();
                    // worldPositionStays is false, so the transform values loaded later are taken
                    // as local to the parent, as they were written.
                    targetGO.transform.SetParent(parentGO != null ? parentGO.transform : null, false);
                }

                if (elemAttrs.HasAttributes)
                {
                    var attributes = elem.Attributes;
                    for (int i = 0, imax = attributes.Count; i < imax; i++)
                    {
                        var attr = attributes[i];
                        // LocalName ignores the prefix, so both a plain id and a data: prefixed
                        // name match. Unknown attributes fall through the switch and are ignored.
                        switch (attr.LocalName)
                        {
                            case k_ObjectName:
                                targetGO.name = attr.Value;
                                break;
                            case k_ObjectLayer:
                                targetGO.layer = attr.Value.ToInt();
                                break;
                            case k_ObjectTag:
                                targetGO.tag = attr.Value;
                                break;
                            case k_ObjectActive:
                                // The writer emits active only for inactive objects, as "0". A
                                // missing attribute therefore leaves a new object active.
                                targetGO.SetActive(attr.Value.ToBool());
                                break;
                            case k_Id:
                                var ele = targetGO.GetComponentOrAddIfRecord<UtmlElement>("AddUtmlElement");
                                ele.SetId(targetGO, attr.Value);
                                break;
                        }
                    }
                }
                // children
                if (elem.HasChildNodes)
                {
                    // Children get this GameObject as parent and no target. Child Object elements
                    // therefore always create new GameObjects, and existing children of the target
                    // are not matched or reused.
                    for (XmlNode child = elem.FirstChild; child != null; child = child.NextSibling)
                        LoadElement(child, target, null, ref restart);
                }
                return;
            }

            if (elem.Name == "Transform" || elem.Name == "RectTransform")
            {
                // the exporter's Transform element: the local position, angles and scale ("x,y,z"); a RectTransform's anchors, size and pivot ("x,y") and its position from the anchors
                var go = (GameObject)parent;
                // The cast throws if the parent is not a GameObject. Values are read from
                // attributes in the urn:data namespace only.
                var trans = elem.Name == "RectTransform" ? go.AddComponent<RectTransform>() : go.transform;
                string Data(string name) => elemAttrs.GetAttribute(name, "urn:data");
                if (trans is RectTransform rect)
                {
                    // Two-part values get ",0" appended because ParseVector3 needs three parts;
                    // "0.5,1" becomes (0.5, 1, 0) and converts to the Vector2 (0.5, 1).
                    if (!Data("anchorMin").IsEmpty()) rect.anchorMin = ParseVector3(Data("anchorMin") + ",0");
                    if (!Data("anchorMax").IsEmpty()) rect.anchorMax = ParseVector3(Data("anchorMax") + ",0");
                    if (!Data("pivot").IsEmpty()) rect.pivot = ParseVector3(Data("pivot") + ",0");
                    if (!Data("sizeDelta").IsEmpty()) rect.sizeDelta = ParseVector3(Data("sizeDelta") + ",0");
                    if (!Data("anchoredPosition3D").IsEmpty()) rect.anchoredPosition3D = ParseVector3(Data("anchoredPosition3D"));
                }
                // This runs after the RectTransform block, so if both localPosition and
                // anchoredPosition3D are present, localPosition is the value that remains.
                if (!Data("localPosition").IsEmpty()) trans.localPosition = ParseVector3(Data("localPosition"));
                if (!Data("localEulerAngles").IsEmpty()) trans.localEulerAngles = ParseVector3(Data("localEulerAngles"));
                if (!Data("localScale").IsEmpty()) trans.localScale = ParseVector3(Data("localScale"));
                return;
            }

            if (elem.Name == k_Component)
            {
                var parentGO = parent as GameObject;
                if (parent != null && parentGO == null) throw new InvalidDataException("Can't load parent. '" + elem.OuterXml + "'");
                var targetCom = target as Component;
                if (target != null && targetCom == null) throw new InvalidDataException("Can't load target. '" + elem.OuterXml + "'");

                // The type name is looked up through Assembly.GetType, so it has to be the name
                // the defining assembly knows the type by, including its namespace.
                var typeName = elemAttrs.GetAttribute(k_Type);
                if (typeName.IsEmpty()) throw new InvalidDataException("Not found load type at attribute. '" + elem.OuterXml + "'");
                var type = FindType(typeName);
                if (type == null) throw new InvalidDataException("Not found type. '" + elem.OuterXml + "'");

                if (targetCom == null)
                {
                    // An existing component of that type is reused, so loading into an object that
                    // already has it updates it instead of adding a second one.
                    target = targetCom = parentGO.GetComponent(type);
                    if (targetCom == null)
                        target = targetCom = parentGO.AddComponent(type);
                }
                // isRoot stops LoadObject from treating the component itself, a
                // UnityEngine.Object, as a src reference. It reads the component's members
                // instead.
                LoadObject(null, null, elemAttrs, type, targetCom, ref restart, true);
                return;
            }

            // Any other node ends up here, including XML comments, whose Name is "#comment".
            UnityEngine.Debug.LogWarning("Skiped " + elem.Name);
        }
        /// <summary>
        /// Uses the invariant culture, so "1.5,2,3" parses as (1.5, 2, 3) whatever the machine
        /// locale. Parts beyond the third are ignored; fewer than three throws.
        /// </summary>
        static Vector3 ParseVector3(string text)
        {
            var v = text.Split(',');
            return new Vector3(float.Parse(v[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(v[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(v[2], System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Searches assemblies in the order the AppDomain returns them, and the first one that
        /// defines the name wins. A null result becomes an InvalidDataException in LoadElement.
        /// </summary>
        Type FindType(string typeName)
        {
            var asses = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0, imax = asses.Length; i < imax; i ++)
            {
                var ass = asses[i];
                var type = ass.GetType(typeName);
                if (type != null) return type;
            }
            return null;
        }

        /// <summary>
        /// When true, members marked IsAttribute are written as data attributes; when false, they
        /// are written as child elements by the second loop of WriteValue. LoadObject does not read
        /// this flag and looks for IsAttribute members only among attributes.
        /// </summary>
        public bool UseAttributeData { get; set; } = true;
        /// <summary>
        /// When true, CanWriteData drops members whose value equals their default. LoadObject
        /// restores those defaults for any member that is absent.
        /// </summary>
        public bool UseSkipDefaultValueFilter { get; set; } = true;

        /// <summary>
        /// Loads one value of the given type from an element or an attribute node. target is the
        /// existing value, updated in place where possible. The checks run in a fixed order: Unity
        /// object reference, string-convertible value, list or array, then a plain object filled
        /// member by member.
        /// </summary>
        object LoadObject(ParsedMember targetMember, object parent, XmlNode elem, Type type, object target, ref bool restart, bool isRoot = false)
        {
            if (!isRoot && typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                object result = null;
                // An element carries the reference in its src attribute. An attribute node is the
                // reference itself. A blank value, such as the "" written for a null or
                // unidentifiable reference, loads as null.
                var uri = elem is XmlElement elemAttr ? elemAttr.GetAttribute(k_Src) : elem.Value;
                if (System.String.IsNullOrWhiteSpace(uri))
                    return null;

                // Text that is not an absolute URI yields null without calling GetUnityObject.
                if (Uri.TryCreate(uri, UriKind.Absolute, out var uriResult))
                {
                    result = GetUnityObject(uriResult, targetMember, parent);
                }
                return result;
            }

            if (ValueConvert.HasConverter(typeof(string), type))
            {
                // Mirrors WriteValue: a child element keeps the text in its value attribute, and
                // an attribute node holds it directly.
                var valString = elem is XmlElement elemVal ? elemVal.GetAttribute(k_Value) : elem.Value;
                return ValueConvert.Convert(valString, typeof(string), type);
            }

            var list = target as IList;
            // List
            if (typeof(IList).IsAssignableFrom(type) ||
                type.IsArray)
            {
                var newList = list;
                Type itemType = null;
                var children = elem.ChildNodes;
                // An array is reused only when its length equals the number of child nodes;
                // otherwise a new one of that length is allocated. A list is reused and trimmed
                // from the end, so 5 items against 3 children drops the last two, and 2 items
                // against 4 children sets two and adds two.
                if (type.IsArray)
                {
                    itemType = type.GetElementType();
                    if (newList == null || newList.Count != children.Count)
                        newList = Array.CreateInstance(itemType, children.Count);
                }
                else
                {
                    itemType = type.GetGenericArguments()[0];
                    if (newList == null)
                        newList = (IList)Activator.CreateInstance(type);
                    while (newList.Count > children.Count)
                    {
                        newList.RemoveAt(newList.Count - 1);
                    }
                }

                for (int i = 0; i < children.Count; i++)
                {
                    // Existing items come from the original collection even when a new array was
                    // allocated, so objects at the same index are updated in place instead of
                    // being rebuilt.
                    object targetItem = list != null && i < list.Count ? list[i] : null;


                    var temp = new ParsedTempArrayMember(i, targetItem, itemType);
                    var item = LoadObject(temp, newList, children[i], itemType, targetItem, ref restart);
                    if (i < newList.Count)
                    {
                        newList[i] = item;
                    }
                    else
                    {
                        newList.Add(item);
                    }
                }
                return newList;
            }

            // Object
            if (target == null)
            {
                // Needs a parameterless constructor for the member's type; the member's current
                // value is reused when present.
                target = Activator.CreateInstance(type);
            }
            var ptype = UtmlTypeParser.GetParsedType(type);

            var attributes = elem.Attributes;
            for (int k = 0, kmax = ptype.Variables.Length; k < kmax; k += 1)
            {
                var field = ptype.Variables[k];
                try
                {
                    if (field.IsAttribute)
                    {
                        if (attributes != null)
                        {
                            // Looks the attribute up by local name in the urn:data namespace, the
                            // namespace ToUtml binds to the data prefix.
                            var attrNode = attributes[field.Name, "urn:data"];
                            if (attrNode != null)
                            {
                                field.SetValue(target, LoadObject(field, target, attrNode, field.ValueType, field.GetValue(target), ref restart));
                                continue;
                            }

                        }
                    }
                    else
                    {
                        // Only direct children are searched, and the first one with the member's
                        // name is taken.
                        var child = FindChildrenByName(elem, field.Name);
                        if (child != null)
                        {
                            field.SetValue(target, LoadObject(field, target, child, field.ValueType, field.GetValue(target), ref restart));
                            continue;
                        }
                    }
                    // 値が無い時はデフォルトを設定しておく
                    field.SetValue(target, field.DefaultValue);
                }
                catch (Exception e)
                {
                    // A failing member is logged and the loop moves on, so one bad value does not
                    // stop the rest of the object from loading.
                    UnityEngine.Debug.LogException(e);
                }
            }
            return target;
        }
        XmlNode FindChildrenByName(XmlNode elem, string localName)
        {
            for (XmlNode child = elem.FirstChild; child != null; child = child.NextSibling)
            {
                if (child.LocalName == localName)
                {
                    return child;
                }
            }
            return null;
        }



        const string k_UTML = "UTML";

        const string k_Xmlns = "xmlns";

        /// <summary>
        /// Writes into sb, or into a new builder when none is given. On a restart the builder is
        /// cleared, which also drops any text the caller had put in it, and the method calls
        /// itself. UtmlElements added in one pass stay on their objects, so each later pass finds
        /// more ids already present.
        /// </summary>
        public string ToUtml(GameObject go, StringBuilder sb = null, string IndentChars = " ")
        {
            IDisposable disposable = null;
            try
            {
                if (sb == null) sb = new StringBuilder();

                XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings()
                {
                    Indent = true,
                    IndentChars = IndentChars,
                    Encoding = Encoding.UTF8
                });
                disposable = writer;
                bool restart = false;
                writer.WriteStartElement(k_UTML);
                // Binds the data prefix to urn:data; the reader looks up member and transform
                // attributes in that namespace.
                writer.WriteAttributeString(k_Xmlns, "data", null, "urn:data");

                WriteElement(writer, go.transform, ref restart);
                writer.WriteEndElement();

                if (restart)
                {
                    writer.Dispose();
                    sb.Clear();
                    // restart
                    return ToUtml(go, sb, IndentChars);
                }
                // The writer is flushed before sb is read. The second Dispose in finally only
                // covers exits by exception, and any error it raises is swallowed.
                writer.Flush();
                writer.Dispose();
                return sb.ToString();
            }
            finally
            {
                try
                {
                    disposable?.Dispose();
                }
                catch { }
            }
        }
        /// <summary>
        /// The id attribute is written only for objects that already have a UtmlElement. If a later
        /// reference adds one, that is what sets restart. Layer, active and tag are written only
        /// when they differ from a new GameObject's values (0, active, Untagged).
        /// </summary>
        void WriteElement(XmlWriter writer, Transform transform, ref bool restart)
        {
            var go = transform.gameObject;
            writer.WriteStartElement(k_Object);

            #region Properties

            // UtmlIdentity
            var ele = transform.GetComponent<UtmlElement>();
            if (ele != null)
            {
                writer.WriteAttributeString(k_Id, ele.GetIdOrMake(go));
            }

            writer.WriteAttributeData(k_ObjectName, go.name);

            if (go.layer != 0) writer.WriteAttributeData(k_ObjectLayer, go.layer);
            if (!go.activeSelf) writer.WriteAttributeData(k_ObjectActive, "0");
            if (go.tag != k_Untagged) writer.WriteAttributeData(k_ObjectTag, go.tag);

            #endregion

            List<Component> list = PList.Take<Component>();
            // GetComponents returns the Transform as well, so it also passes through WriteValue.
            transform.GetComponents(list);
            for (int i = 0, imax = list.Count; i < imax; i++)
            {
                WriteValue(writer, list[i], ref restart);
            }
            for (int i = 0, imax = transform.childCount; i < imax; i++)
            {
                // Children go out in sibling order, and LoadElement recreates them in document
                // order.
                WriteElement(writer, transform.GetChild(i), ref restart);
            }

            writer.WriteEndElement();
        }
        public static Dictionary<Type, Func<object, string>> ValueExporters = new Dictionary<Type, Func<object, string>>();

        /// <summary>
        /// Writes one value. With elemName null the value is a component and gets a Component
        /// element with its type name; otherwise it becomes an element named after the member.
        /// forceStart makes an element appear even when every member is at its default.
        /// </summary>
        void WriteValue(XmlWriter writer, object value, ref bool restart, string elemName = null, bool forceStart = false)
        {
            if (value == null) return;

            // Skipped because the reader rebuilds the UtmlElement from the Object element's id
            // attribute.
            if (value is UtmlElement)
                return;

            // A Unity object held by a member is written as a reference in src, not expanded. A
            // top-level component, with no elemName, falls through and has its members written
            // instead.
            if (elemName != null && value is UObject uobj)
            {
                writer.WriteStartElement(elemName);
                writer.WriteAttributeString(k_Src, GetUnityObjectValue(value, ref restart));
                writer.WriteEndElement();
                return;
            }
            var type = value.GetType();
            if (type.GetCustomAttribute<IgnoreUtmlAttribute>() != null ||
                type.GetCustomAttribute<NonSerializedAttribute>() != null)
            {
                return;
            }

            // Values that convert to a string are written as an element whose value attribute
            // LoadObject reads back.
            if (ValueConvert.TryConvert(value, type, typeof(string), out var v))
            {
                writer.WriteStartElement(elemName);
                writer.WriteAttributeString(k_Value, (string)v);
                writer.WriteEndElement();
                return;
            }

            // A registered exporter for the exact type takes over writing entirely, including its
            // own element.
            if (UtmlTypeParser.Exporters.TryGetValue(type, out var action))
            {
                action(writer, value);
                return;
            }

            if (value is IList list)
            {
                // An empty list writes nothing; on load the member is then set to its default.
                if (list.Count == 0)
                    return;

                writer.WriteStartElement(elemName);
                for (int i = 0, imax = list.Count; i < imax; i++)
                {
                    if (list[i] == null) writer.WriteElementString("item", null); // an unassigned entry keeps its place
                    else WriteValue(writer, list[i], ref restart, "item", true);
                }
                writer.WriteEndElement();
                return;
            }

            if (value is IDictionary dic)
            {
                //このまま書いてはだめ
                return;
            }

            var ptype = UtmlTypeParser.GetParsedType(type);

            bool started = false;

            // Opens the element lazily, so a nested object whose members all match their defaults
            // writes nothing at all. A component, with no elemName, opens at once so the reader
            // still adds the component.
            void Start()
            {
                if (!started)
                {
                    started = true;
                    if (elemName != null)
                    {
                        writer.WriteStartElement(elemName);
                    }
                    else
                    {
                        writer.WriteStartElement(k_Component);
                        writer.WriteAttributeString(k_Type, ptype.Name);
                    }
                }
            }
            if (forceStart || elemName == null)
            {
                Start();
            }
            // Attributes are written in a first pass because XmlWriter rejects attributes after
            // child content, which the second pass produces.
            if (UseAttributeData)
            {
                for (int k = 0, kmax = ptype.Variables.Length; k < kmax; k += 1)
                {
                    var field = ptype.Variables[k];
                    if (!field.IsAttribute) continue;
                    try
                    {
                        var fieldValue = field.GetValue(value);
                        if (CanWriteData(fieldValue, field.DefaultValue))
                        {
                            Start();

                            if (fieldValue == null)
                            {
                                // A null member is written as an empty attribute; for a Unity
                                // object member LoadObject reads that back as null.
                                writer.WriteAttributeData(field.Name, "");
                            }
                            else if (field.ValueType.IsSubclassOf(typeof(UnityEngine.Object)))
                            {
                                writer.WriteAttributeData(field.Name, GetUnityObjectValue(fieldValue, ref restart));
                            }
                            else
                            {
                                writer.WriteAttributeData(field.Name, ValueConvert.ConvertCast<string>(fieldValue, field.ValueType));
                            }


                        }
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }
            }
            for (int k = 0, kmax = ptype.Variables.Length; k < kmax; k += 1)
            {
                var field = ptype.Variables[k];
                // With UseAttributeData on, attribute members were handled above. With it off,
                // every member is written here as a child element.
                if (UseAttributeData && field.IsAttribute) continue;
                try
                {
                    var fieldValue = field.GetValue(value);
                    if (CanWriteData(fieldValue, field.DefaultValue))
                    {
                        Start();
                        WriteValue(writer, fieldValue, ref restart, field.Name);
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
            if (started)
            {
                writer.WriteEndElement();
            }
            return;
        }
        /// <summary>
        /// Decides whether a member is worth writing. For example, an int of 0 with default 0 is
        /// skipped, while 5 is written. A null with a non-null default is written so that the null
        /// survives loading, and a null with a null default is skipped. Equals compares boxed
        /// values by value, but reference types without an override compare by identity.
        /// </summary>
        bool CanWriteData(object obj, object defValue)
        {
            if (!UseSkipDefaultValueFilter)
                return true;

            if (obj == null && defValue != null)
            {
                return true;
            }
            if (obj != null && !obj.Equals(defValue))
            {
                return true;
            }
            return false;
        }
        string GetUnityObjectValue(object value, ref bool restart)
        {
            if (value != null)
            {
                var go = value as GameObject;
                var com = value as Component;
                if (com != null) go = com.gameObject;
                if (go != null)
                {
                    var element = go.GetComponent<UtmlElement>();
                    if (element == null)
                    {
                        // Adding the UtmlElement here gives the referenced object an id after its
                        // Object element may already have been written without one, so restart
                        // asks ToUtml for another pass.
                        element = go.AddComponent<UtmlElement>();
                        restart = true;
                    }
                    return k_SchemeId + element.GetIdOrMake(value);
                }
            }
            return "";
        }

    }
}
