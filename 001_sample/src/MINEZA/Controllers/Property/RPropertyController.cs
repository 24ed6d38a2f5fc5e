using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using LitJson;
using MINEZA.Utils;

namespace MINEZA
{
    /// <summary>
    /// 사용자 속성 / The signed-in user's typed key/value properties, under the server's schema (type, default,
    /// editable and readable flags). A value reads as its type (int, long, float, double, string, bool); a key with
    /// no value reads as its default. Values travel as invariant strings, so longs and doubles keep every digit.
    /// </summary>
    [Controller("Prop")]
    public class RPropertyController : BaseController
    {
        readonly Dictionary<string, RPropertyHeader> m_Headers = new Dictionary<string, RPropertyHeader>();
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public RPropertyController(RApp app) : base(app) { }

        /// <summary>
        /// The key's value, its default when it has none, or null for a key the schema does not have.
        /// </summary>
        public object this[string key]
        {
            get
            {
                lock (m_Values)
                {
                    if (m_Values.TryGetValue(key, out var value))
                        return value;
                    return m_Headers.TryGetValue(key, out var header) ? Parse(header.Type, header.DefaultValue) : null;
                }
            }
        }

        public IEnumerable<string> GetAllKeys()
        {
            lock (m_Values)
                return m_Headers.Keys.ToList();
        }

        public IEnumerable<KeyValuePair<string, object>> GetAllProperties()
        {
            return GetAllKeys().Select(key => new KeyValuePair<string, object>(key, this[key])).ToList();
        }

        public int GetInt(string key) => this[key] is object value ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : 0;

        /// <summary>
        /// 속성 전체 갱신 / Reads the schema and every readable value.
        /// </summary>
        public override async Task<MinezaResponse> UpdateAsync(bool force = false)
        {
            var response = await GetAuthAsync(API_URI + "/me");
            if (response)
            {
                var headers = JsonMapper.ToObject<List<RPropertyHeader>>(new JsonDataReader(response.RawResult["headers"]));
                lock (m_Values)
                {
                    m_Headers.Clear();
                    m_Values.Clear();
                    foreach (var header in headers)
                        m_Headers[header.Key] = header;
                }
                Apply(response.RawResult["values"]);
            }
            return response;
        }

        public Task<MinezaResponse> Put(string key, object value)
        {
            return Put(new[] { new KeyValuePair<string, object>(key, value) });
        }

        /// <summary>
        /// 속성 저장 / Stores the values, all or none: DisableField for a key the client may not edit.
        /// </summary>
        public async Task<MinezaResponse> Put(IEnumerable<KeyValuePair<string, object>> values)
        {
            var content = FormPostContent.Take();
            foreach (var pair in values)
                content.Add(pair.Key, pair.Value);
            return Apply(await PutAuthAsync(API_URI + "/me", content));
        }

        /// <summary>
        /// 속성 삭제 / Sets the keys back to their defaults.
        /// </summary>
        public async Task<MinezaResponse> DeleteAsync(params string[] keys)
        {
            var response = await DeleteAuthAsync(API_URI + "/me?" + string.Join("&", keys.Select(k => "keys=" + Escape(k))));
            if (response)
            {
                lock (m_Values)
                    foreach (var key in keys)
                        m_Values.Remove(key);
            }
            return response;
        }

        /// <summary>
        /// 속성 증감 / Adds to a number on the server, in the key's type (whole numbers only for int and long keys).
        /// </summary>
        public async Task<MinezaResponse> Increase(string key, double value)
        {
            return Apply(await PatchAuthAsync(API_URI + "/me/" + Escape(key) + "/Increase?v=" + FormPostContent.Format(value)));
        }

        /// <summary>
        /// 속성 조회 / Reads one key: NormalAccessFailed for a key the client may not read.
        /// </summary>
        public async Task<MinezaResponse<object>> GetKeyAsync(string key)
        {
            var response = await GetAuthAsync<object>(API_URI + "/me/" + Escape(key));
            if (response)
            {
                Apply(response.RawResult);
                response.Result = this[key];
            }
            return response;
        }

        MinezaResponse Apply(MinezaResponse response)
        {
            if (response)
                Apply(response.RawResult);
            return response;
        }

        void Apply(JsonData values)
        {
            if (values == null)
                return;
            lock (m_Values)
            {
                foreach (var key in values.Keys)
                {
                    if (m_Headers.TryGetValue(key, out var header))
                        m_Values[key] = Parse(header.Type, (string)values[key]);
                }
            }
        }

        static object Parse(PropertyType type, string text)
        {
            var culture = CultureInfo.InvariantCulture;
            switch (type)
            {
                case PropertyType.Int: return int.Parse(text, culture);
                case PropertyType.Long: return long.Parse(text, culture);
                case PropertyType.Float: return float.Parse(text, culture);
                case PropertyType.Double: return double.Parse(text, culture);
                case PropertyType.Bool: return bool.Parse(text);
                default: return text ?? "";
            }
        }
    }
}
