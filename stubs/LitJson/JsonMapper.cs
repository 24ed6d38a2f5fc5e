// Stand-in for LitJson's JsonMapper (with the fork's overloads): maps objects as LitJson does, the work handed to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace LitJson
{
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);
    public delegate void ExporterFunc<T>(T obj, IJsonWriter writer);

    /// <summary>The fork's writer handed to exporters.</summary>
    public interface IJsonWriter
    {
        void Write(string str);
    }

    public static class JsonMapper
    {
        /// <summary>LitJson's rules: public fields and public properties, set through any setter, [JsonIgnore] left out.</summary>
        sealed class LitJsonContract : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member is PropertyInfo info) property.Writable = info.GetSetMethod(true) != null;
                if (member.IsDefined(typeof(JsonIgnoreAttribute), true)) property.Ignored = true;
                return property;
            }
        }

        /// <summary>The registered importers (from a JSON value of one type) and exporters, by the type they make or write.</summary>
        sealed class Registered : JsonConverter
        {
            public readonly Dictionary<Type, Func<JToken, object>> importers = new Dictionary<Type, Func<JToken, object>>();
            public readonly Dictionary<Type, Action<object, IJsonWriter>> exporters = new Dictionary<Type, Action<object, IJsonWriter>>();

            public override bool CanConvert(Type type) => importers.ContainsKey(type) || exporters.ContainsKey(type);

            public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                if (token.Type == JTokenType.Null) return null;
                return importers.TryGetValue(type, out var import) ? import(token) : token.ToObject(type, s_Plain);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (exporters.TryGetValue(value.GetType(), out var export)) export(value, new Writer(writer));
                else s_Plain.Serialize(writer, value);
            }
        }

        sealed class Writer : IJsonWriter
        {
            readonly JsonWriter m_Writer;
            public Writer(JsonWriter writer) { m_Writer = writer; }
            public void Write(string str) => m_Writer.WriteValue(str);
        }

        static readonly Registered s_Registered = new Registered();
        static readonly JsonSerializer s_Plain = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new LitJsonContract(), DateParseHandling = DateParseHandling.None });

        /// <summary>
        /// A reference loop throws JsonSerializationException as soon as it is met in this stub,
        /// unlike LitJson, which follows it until its nesting limit of 100 and then throws
        /// JsonException.
        /// </summary>
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            Converters = { s_Registered },
            ContractResolver = new LitJsonContract(),
            DateParseHandling = DateParseHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Error,
        };
        static readonly JsonSerializer s_Serializer = JsonSerializer.Create(s_Settings);

        public static JsonData ToObject(string json) => new JsonData(JsonConvert.DeserializeObject<JToken>(json, s_Settings));
        public static T ToObject<T>(string json) => JsonConvert.DeserializeObject<T>(json, s_Settings);
        public static T ToObject<T>(JsonDataReader reader) => reader.m_Data.m_Token.ToObject<T>(s_Serializer);

        /// <summary>Fills the given object's members from the JSON (the fork's populate).</summary>
        public static void ToObjectOverride(string json, object target) => JsonConvert.PopulateObject(json, target, s_Settings);

        /// <summary>
        /// Importers are keyed by the target type alone in this stub, so one from string and one
        /// from int for the same type keep only the last registered, unlike LitJson, which keeps
        /// one per pair of JSON and target type.
        /// </summary>
        public static void RegisterImporter<TJson, TValue>(ImporterFunc<TJson, TValue> importer)
            => s_Registered.importers[typeof(TValue)] = token => importer(token.ToObject<TJson>());

        public static void RegisterExporter<T>(ExporterFunc<T> exporter)
            => s_Registered.exporters[typeof(T)] = (obj, writer) => exporter((T)obj, writer);

        public static string ToJson(object obj) => ToJson(obj, false);
        /// <summary>The fork's overload: the second argument asks for indented output.</summary>
        public static string ToJson(object obj, bool prettyPrint) =>
            JsonConvert.SerializeObject(obj is JsonData data ? data.m_Token : obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
    }
}
