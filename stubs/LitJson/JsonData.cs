// Stand-in for the LitJson fork's JSON value: a JSON tree held in a Newtonsoft.Json token.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace LitJson
{
    public class JsonData
    {
        internal readonly JToken m_Token;

        public JsonData() : this(JValue.CreateNull()) { }
        internal JsonData(JToken token) { m_Token = token ?? JValue.CreateNull(); }

        /// <summary>
        /// A value that is neither an array nor an object counts 0 in this stub, unlike LitJson,
        /// which throws InvalidOperationException.
        /// </summary>
        public int Count => m_Token is JContainer container ? container.Count : 0;
        public ICollection<string> Keys => m_Token is JObject o ? o.Properties().Select(p => p.Name).ToList() : new List<string>();

        /// <summary>The member's value; throws KeyNotFoundException when it is absent, as LitJson does.</summary>
        public JsonData this[string key] => m_Token is JObject o && o.TryGetValue(key, out var v) ? new JsonData(v) : throw new KeyNotFoundException(key);
        public JsonData this[int index] => new JsonData(((JArray)m_Token)[index]);

        public bool ContainsKey(string key) => m_Token is JObject o && o.ContainsKey(key);

        // The fork's accessors: the member's value, or null / 0 / false when it is absent.
        public JsonData GetJson(string key) => ContainsKey(key) && m_Token[key].Type != JTokenType.Null ? this[key] : null;
        public string GetString(string key) => GetJson(key) is JsonData v ? (string)v : null;
        public int GetInt(string key) => GetJson(key) is JsonData v ? (int)v : 0;
        public bool GetBoolean(string key) => GetJson(key) is JsonData v && (bool)v;
        public bool TryGetString(string key, out string value) => (value = GetString(key)) != null;
        public bool TryGetInt(string key, out int value)
        {
            var v = GetJson(key);
            value = v == null ? 0 : (int)v;
            return v != null;
        }

        public string ToJson() => m_Token.ToString(Newtonsoft.Json.Formatting.None);
        public override string ToString() => m_Token.Type == JTokenType.String ? (string)m_Token : ToJson();

        public static explicit operator string(JsonData data) => data?.m_Token.Type == JTokenType.Null ? null : data?.ToString();
        /// <summary>
        /// Any convertible value casts in this stub ("7" gives 7, 2.5 gives 2), unlike LitJson,
        /// which throws InvalidCastException unless the value holds an int.
        /// </summary>
        public static explicit operator int(JsonData data) => Convert.ToInt32(((JValue)data.m_Token).Value, CultureInfo.InvariantCulture);
        public static explicit operator bool(JsonData data) => Convert.ToBoolean(((JValue)data.m_Token).Value, CultureInfo.InvariantCulture);
        public static explicit operator DateTime(JsonData data) => data.m_Token.Type == JTokenType.Date ? (DateTime)data.m_Token
            : DateTime.Parse((string)data.m_Token, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }
}
