using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UTML;
using Object = UnityEngine.Object;

namespace Seltevel.Player
{
    /// <summary>
    /// Unity's asset loading, as the host does it: a view (.xml) is a prefab read with UTML, a data asset (.json) is
    /// a ScriptableObject (or a mesh or a clip) whose serialized fields and properties the file sets, and art (images, fonts,
    /// materials) is a blank placeholder.
    /// References in files are "id://id" (an object of the same view) or "addr://address" (another asset).
    /// </summary>
    public static class Content
    {
        public static void Use(params string[] folders)
        {
            // Folders already listed are skipped, so calling this again keeps the earlier order.
            EngineHost.contentFolders.AddRange(folders.Where(f => !EngineHost.contentFolders.Contains(f)));
            EngineHost.assetLoader = Load;
        }

        static Object Load(string file, Type type)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".xml":
                    var prefab = LoadView(File.ReadAllText(file), EngineHost.assetRoot);
                    prefab.name = Path.GetFileNameWithoutExtension(file);
                    // A request for GameObject, or a base type of it, gets the prefab. Any other
                    // type gets that component on its root.
                    return type.IsAssignableFrom(typeof(GameObject)) ? prefab : prefab.GetComponent(type);
                case ".json":
                    // Non-ScriptableObject assets, such as meshes and clips, are made through
                    // their parameterless constructor.
                    var asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type);
                    asset.name = Path.GetFileNameWithoutExtension(file);
                    Fill(asset, JsonNode.Parse(File.ReadAllText(file)));
                    return asset;
                case ".ttf":
                case ".otf":
                    return new Font(Path.GetFileNameWithoutExtension(file));
                default:
                    // Art is a 1×1 blank texture. A Material wraps it with the Standard shader,
                    // and a Sprite covers its single pixel with a centred pivot.
                    var texture = new Texture2D(1, 1) { name = Path.GetFileNameWithoutExtension(file) };
                    if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = texture.name, mainTexture = texture };
                    if (type != typeof(Sprite)) return texture;
                    var sprite = Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
                    sprite.name = texture.name;
                    return sprite;
            }
        }

        /// <summary>Builds the view's objects under the parent, pointing its id:// references at them (those made later once all are).</summary>
        public static GameObject LoadView(string xml, Transform parent)
        {
            var root = new GameObject();
            // With false, the root keeps its local transform under the parent.
            root.transform.SetParent(parent, false);
            var pending = new List<(ParsedMember member, object owner, string id)>();
            var mapper = new UtmlMapperInstancer();
            mapper.GetUnityObject = (uri, member, owner) =>
            {
                var reference = uri.OriginalString.Substring(uri.Scheme.Length + 3);
                if (uri.Scheme == "addr") return EngineHost.LoadAsset(reference, member.ValueType);
                var made = root.GetComponentsInChildren<UtmlElement>(true).FirstOrDefault(e => e.id == reference)?.gameObject;
                if (made != null) return member.ValueType == typeof(GameObject) ? made : made.GetComponent(member.ValueType);
                // An object whose id is not made yet is queued, and the member is set to null
                // until the pass after ToObject.
                pending.Add((member, owner, reference));
                return null;
            };
            mapper.ToObject(xml, root);
            // Adding a RectTransform replaces the plain Transform on that object.
            foreach (var canvas in root.GetComponentsInChildren<Canvas>(true)) // the editor makes UI objects with RectTransforms
                foreach (var t in canvas.GetComponentsInChildren<Transform>(true))
                    if (!(t is RectTransform)) t.gameObject.AddComponent<RectTransform>();
            var byId = root.GetComponentsInChildren<UtmlElement>(true).ToLookup(e => e.id, e => e.gameObject); // an id may be missing or shared
            foreach (var (member, owner, id) in pending)
            {
                var go = byId[id].First(); // the first, as a reference made at once
                member.SetValue(owner, member.ValueType.IsAssignableFrom(typeof(GameObject)) ? go : (object)go.GetComponent(member.ValueType));
            }
            return root;
        }

        /// <summary>Sets the serialized fields (public or [SerializeField]) and the public properties that the JSON names, as Unity's importer would.</summary>
        static void Fill(object target, JsonNode json)
        {
            // The walk goes down each base type up to UnityEngine.Object. DeclaredOnly shows each
            // level its own private fields once, and Object's own members are never set.
            for (var t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && json[field.Name] is JsonNode value)
                        field.SetValue(target, Convert(value, field.FieldType));
                foreach (var property in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (property.CanWrite && json[property.Name] is JsonNode value)
                        property.SetValue(target, Convert(value, property.PropertyType));
            }
        }

        static object Convert(JsonNode json, Type type)
        {
            // An object value is an asset address. A missing font becomes a new Font of that name,
            // and any other missing asset becomes null.
            if (typeof(Object).IsAssignableFrom(type)) return EngineHost.LoadAsset((string)json, type) ?? (type == typeof(Font) ? new Font((string)json) : null);
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = json.AsArray().Select(item => Convert(item, itemType)).ToList();
                // A list starts empty and is filled through Add, while an array is sized to the
                // items first.
                var list = type.IsArray ? Array.CreateInstance(itemType, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                    if (list is Array array) array.SetValue(items[i], i); else list.Add(items[i]);
                return list;
            }
            if (json is JsonObject)
            {
                // A nonpublic constructor is allowed. A struct is filled in its boxed copy, and
                // that copy is returned.
                var value = Activator.CreateInstance(type, true);
                Fill(value, json);
                return value;
            }
            // Enums are parsed from their JSON text by name, such as "Left". Everything else goes
            // through the JSON serializer.
            return type.IsEnum ? Enum.Parse(type, json.ToString()) : System.Text.Json.JsonSerializer.Deserialize(json, type);
        }
    }
}
