// Stand-in for LitJson's JsonMapper (with the fork's overloads): maps objects as LitJson does, the work handed to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace LitJson
{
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

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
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

        public static string ToJson(object obj) => ToJson(obj, false);
        /// <summary>The fork's overload: the second argument asks for indented output.</summary>
        public static string ToJson(object obj, bool prettyPrint) =>
            JsonConvert.SerializeObject(obj is JsonData data ? data.m_Token : obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
    }
}
