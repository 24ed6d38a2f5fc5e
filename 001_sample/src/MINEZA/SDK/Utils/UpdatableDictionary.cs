using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;

namespace MINEZA.Utils
{
    /// <summary>
    /// 증분 갱신 사전 / A dictionary that takes a server reply's entries over, all at once or as a delta.
    /// </summary>
    public class UpdatableDictionary<K, V> : Dictionary<K, V>
    {
        /// <summary>
        /// Reads raw[field], an object keyed by id: clears first when replaceAll, then adds or replaces each entry sent.
        /// </summary>
        public void Apply(JsonData raw, string field, bool replaceAll)
        {
            if (replaceAll) Clear();
            var entries = raw?.GetJson(field);
            if (entries == null) return;
            foreach (var key in entries.Keys)
            {
                this[(K)Convert.ChangeType(key, typeof(K), CultureInfo.InvariantCulture)] = JsonMapper.ToObject<V>(new JsonDataReader(entries[key]));
            }
        }
    }
}
