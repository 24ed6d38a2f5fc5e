/*
 * Helpers for IDictionary that add conditional inserts and updates, bulk copies between
 * dictionaries, lookups with fallbacks, and typed readers for loosely typed maps whose values may
 * be boxed numbers, strings, lists or nested dictionaries. The typed readers share one pattern:
 * fetch dic[key], branch on the value's exact runtime type, convert, and return the caller's
 * default when the key is missing, the value is null or any conversion throws. The Vector3 and
 * Quaternion readers reuse GetFloat for nested x/y/z/w dictionaries. SetDateTime writes the string
 * form that GetDateTime tries first.
 */
using LitJson;

using System;
using System.Collections.Generic;
using UnityEngine;

public static class DictionaryExtension
{
    /// <summary>
    /// Returns true when the key ends up mapped to value, either because the key was absent and
    /// value was added, or because it already held that same instance. T is constrained to class,
    /// so != compares references here: an equal but distinct object returns false and leaves the
    /// entry untouched.
    /// </summary>
    public static bool TryAddWithExists<K,T>(this IDictionary<K, T> dic, K key, T value) where T : class
    {
        if (dic.TryGetValue(key, out T val))
        {
            if(val != value)
            {
                return false;
            }
        }
        else
        {
            dic.Add(key, value);
        }

        return true;
    }

    public static T PutAndValueResult<K, T>(this IDictionary<K, T> dict, K key, T val)
    {
        dict[key] = val;
        return val;
    }


    /// <summary>
    /// Existing entries are never replaced, and the return value tells whether the insert happened.
    /// </summary>
    public static bool AddIfNot<K, T>(this IDictionary<K, T> dict, K key, T val)
    {
        if (!dict.ContainsKey(key))
        {
            dict.Add(key, val);
            return true;
        }
        else
            return false;
    }
    /// <summary>
    /// The mirror of AddIfNot: it updates only keys already present and returns false, without
    /// adding, when the key is missing.
    /// </summary>
    public static bool SetOnlyExists<K, T>(this IDictionary<K, T> dic, K key, T value)
    {
        if (dic.ContainsKey(key))
        {
            dic[key] = value;
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// The constraint T2 : T lets a dictionary whose values are a derived type be copied into one
    /// holding the base type. Add throws on a key already in dest, and the entries copied before
    /// that key stay in place.
    /// </summary>
    public static void AddRange<K, T, T2>(this IDictionary<K, T> dest, Dictionary<K, T2> src) where T : class where T2 : T
    {
        var e = src.GetEnumerator();
        while (e.MoveNext())
        {
            dest.Add(e.Current.Key, e.Current.Value);
        }
    }
    /// <summary>
    /// Keys already in dest keep their old value, and only new keys are copied.
    /// </summary>
    public static void AddRangeIfNot<K, T, T2>(this IDictionary<K, T> dest, Dictionary<K, T2> src) where T : class where T2 : T
    {
        var e = src.GetEnumerator();
        while (e.MoveNext())
        {
            dest.AddIfNot(e.Current.Key, e.Current.Value);
        }
    }
    /// <summary>
    /// Only keys that dest already has are overwritten; keys found only in src are ignored.
    /// </summary>
    public static void SetRangeIfExists<K, T, T2>(this IDictionary<K, T> dest, Dictionary<K, T2> src) where T : class where T2 : T
    {
        var e = src.GetEnumerator();
        while (e.MoveNext())
        {
            dest.SetOnlyExists(e.Current.Key, e.Current.Value);
        }
    }
    /// <summary>
    /// Every entry is copied with overwrite, so src wins on any shared key.
    /// </summary>
    public static void PutRange<K, T, T2>(this IDictionary<K, T> dest, Dictionary<K, T2> src) where T : class where T2 : T
    {
        var e = src.GetEnumerator();
        while (e.MoveNext())
        {
            dest[e.Current.Key] = e.Current.Value;
        }
    }
    /// <summary>
    /// A missing key yields default(T) instead of the KeyNotFoundException the indexer would throw.
    /// </summary>
    public static T Get<K, T>(this IDictionary<K, T> dict, K key)
    {
        if (dict.TryGetValue(key, out var val))
        {
            return val;
        }
        else
        {
            return default(T);
        }
    }

    public static T Get<K, T>(this IDictionary<K, T> dict, K key, T def)
    {
        if (dict.TryGetValue(key, out var val))
        {
            return val;
        }
        else
        {
            return def;
        }
    }

    /// <summary>
    /// Unlike the Func overloads of Get, this stores the created instance under key, so later calls
    /// return the same object. Activator.CreateInstance&lt;T&gt; needs a public parameterless
    /// constructor and throws otherwise.
    /// </summary>
    public static T GetOrNew<K, T>(this IDictionary<K, T> dict, K key) where T : class
    {
        if (dict.TryGetValue(key, out var val))
            return val;
        else
        {
            val = Activator.CreateInstance<T>();
            dict[key] = val;
            return val;
        }
    }

    /// <summary>
    /// The fallback receives the dictionary itself and runs only on a miss. Its result is returned
    /// but not stored.
    /// </summary>
    public static T Get<K, T>(this IDictionary<K, T> dict, K key, Func<IDictionary<K, T>, T> def)
    {
        if (dict.TryGetValue(key, out var val))
        {
            return val;
        }
        else
        {
            return def(dict);
        }
    }

    /// <summary>
    /// def is invoked only when the key is absent, and its result is not stored.
    /// </summary>
    public static T Get<K, T>(this IDictionary<K, T> dict, K key, Func<T> def)
    {
        if (dict.TryGetValue(key, out var val))
        {
            return val;
        }
        else
        {
            return def();
        }
    }

    /// <summary>
    /// Every failure yields def. A missing key throws KeyNotFoundException from the indexer and a
    /// null value throws on GetType, and the catch below handles both. Types are matched by exact
    /// runtime type, so an enum or a ushort skips every branch and goes through Convert.ToInt32.
    /// </summary>
    public static int GetInt<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, int def = 0)
    {
        try
        {
            object val = dic[key];
            var t = val.GetType();
            if (t == typeof(int))
                return (int)val;
            // int.Parse rejects a fractional part, so "3.5" throws and returns def rather than 3.
            if (t == typeof(string))
                return int.Parse((string)val);
            // Casting a float to int truncates toward zero: 2.9f becomes 2 and -2.9f becomes -2.
            if (t == typeof(float))
                return (int)(float)val;
            if (t == typeof(bool))
                return (bool)val ? 1 : 0;
            if (t == typeof(byte))
                return (byte)val;
            if (t == typeof(short))
                return (short)val;
            if (t == typeof(long))
                return (int)(long)val;
            if (t == typeof(uint))
                return (int)(uint)val;
            if (t == typeof(double))
                return (int)(double)val;
            if (t == typeof(sbyte))
                return (sbyte)val;
            if (t == typeof(ulong))
                return (int)(ulong)val;
            if (t == typeof(decimal))
                return (int)(decimal)val;
            return Convert.ToInt32(dic[key]);
        }
        catch
        {
            return def;
        }
    }
    /// <summary>
    /// Uses the same lookup and fallback rules as GetInt, producing a float. Double and decimal
    /// values are narrowed, so digits beyond about seven significant ones are lost.
    /// </summary>
    public static float GetFloat<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, float def = 0)
    {
        try
        {
            object val = dic[key];
            var t = val.GetType();
            if (t == typeof(float))
                return (float)val;
            // float.Parse uses the current culture, so the accepted decimal separator depends on
            // the machine's settings.
            if (t == typeof(string))
                return float.Parse((string)val);
            if (t == typeof(int))
                return (int)val;
            if (t == typeof(bool))
                return (bool)val ? 1 : 0;
            if (t == typeof(byte))
                return (byte)val;
            if (t == typeof(short))
                return (short)val;
            if (t == typeof(long))
                return (long)val;
            if (t == typeof(uint))
                return (uint)val;
            if (t == typeof(double))
                return (float)(double)val;
            if (t == typeof(sbyte))
                return (sbyte)val;
            if (t == typeof(ushort))
                return (ushort)val;
            if (t == typeof(ulong))
                return (ulong)val;
            if (t == typeof(decimal))
                return (float)(decimal)val;
            return Convert.ToSingle(dic[key]);
        }
        catch
        {
            return def;
        }
    }
    /// <summary>
    /// Follows the same pattern as GetFloat with double as the target. Every numeric branch widens,
    /// except decimal, which is converted explicitly.
    /// </summary>
    public static double GetDouble<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, double def = 0)
    {
        try
        {
            object val = dic[key];
            var t = val.GetType();
            if (t == typeof(double))
                return (double)val;
            if (t == typeof(string))
                return double.Parse((string)val);
            if (t == typeof(int))
                return (int)val;
            if (t == typeof(float))
                return (float)val;
            if (t == typeof(bool))
                return (bool)val ? 1 : 0;
            if (t == typeof(byte))
                return (byte)val;
            if (t == typeof(short))
                return (short)val;
            if (t == typeof(long))
                return (long)val;
            if (t == typeof(uint))
                return (uint)val;
            if (t == typeof(sbyte))
                return (sbyte)val;
            if (t == typeof(ushort))
                return (ushort)val;
            if (t == typeof(ulong))
                return (ulong)val;
            if (t == typeof(decimal))
                return (double)(decimal)val;
            return Convert.ToDouble(val);
        }
        catch
        {
            return def;
        }
    }
    /// <summary>
    /// Numbers map to true when they are nonzero, so 0.0 is false and -1 is true. Strings go
    /// through bool.Parse, which accepts only "True" or "False" in any case, so "1" or "yes" throws
    /// and returns def.
    /// </summary>
    public static bool GetBool<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, bool def = false)
    {
        try
        {
            object val = dic[key];
            var t = val.GetType();
            if (t == typeof(bool))
                return (bool)val;
            if (t == typeof(string))
                return bool.Parse((string)val);
            if (t == typeof(int))
                return (int)val != 0;
            if (t == typeof(float))
                return (float)val != 0;
            if (t == typeof(double))
                return (double)val != 0;
            if (t == typeof(byte))
                return (byte)val != 0;
            if (t == typeof(short))
                return (short)val != 0;
            if (t == typeof(long))
                return (long)val != 0;
            if (t == typeof(uint))
                return (uint)val != 0;
            if (t == typeof(sbyte))
                return (sbyte)val != 0;
            if (t == typeof(ushort))
                return (ushort)val != 0;
            if (t == typeof(ulong))
                return (ulong)val != 0;
            if (t == typeof(decimal))
                return (decimal)val != 0;
            return Convert.ToBoolean(val);
        }
        catch
        {
            return def;
        }
    }
    /// <summary>
    /// Follows the same pattern as GetInt with long as the target. Float, double and decimal values
    /// are truncated toward zero.
    /// </summary>
    public static long GetLong<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, long def = 0)
    {
        try
        {
            object val = dic[key];
            var t = val.GetType();
            if (t == typeof(long))
                return (long)val;
            if (t == typeof(string))
                return long.Parse((string)val);
            if (t == typeof(int))
                return (int)val;
            if (t == typeof(float))
                return (long)(float)val;
            if (t == typeof(bool))
                return (bool)val ? 1 : 0;
            if (t == typeof(byte))
                return (byte)val;
            if (t == typeof(short))
                return (short)val;
            if (t == typeof(double))
                return (long)(double)val;
            if (t == typeof(uint))
                return (uint)val;
            if (t == typeof(sbyte))
                return (sbyte)val;
            if (t == typeof(ushort))
                return (ushort)val;
            if (t == typeof(ulong))
                return (long)(ulong)val;
            if (t == typeof(decimal))
                return (long)(decimal)val;
            return Convert.ToInt64(val);
        }
        catch
        {
            return def;
        }
    }
    /// <summary>
    /// Follows the same pattern with ulong as the target. Signed sources are cast directly, so how
    /// a negative value converts depends on whether arithmetic is checked; if the cast throws, def
    /// is returned.
    /// </summary>
    public static ulong GetULong<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, ulong def = 0)
    {
        try
        {
            object val = dic[key];
            var t = val.GetType();
            if (t == typeof(ulong))
                return (ulong)val;
            if (t == typeof(string))
                return ulong.Parse((string)val);
            if (t == typeof(int))
                return (ulong)(int)val;
            if (t == typeof(float))
                return (ulong)(float)val;
            if (t == typeof(bool))
                return (bool)val ? 1ul : 0ul;
            if (t == typeof(byte))
                return (byte)val;
            if (t == typeof(short))
                return (ulong)(short)val;
            if (t == typeof(double))
                return (ulong)(double)val;
            if (t == typeof(uint))
                return (uint)val;
            if (t == typeof(sbyte))
                return (ulong)(sbyte)val;
            if (t == typeof(ushort))
                return (ushort)val;
            if (t == typeof(long))
                return (ulong)(long)val;
            if (t == typeof(decimal))
                return (ulong)(decimal)val;
            return Convert.ToUInt64(val);
        }
        catch
        {
            return def;
        }
    }
    /// <summary>
    /// Any present non-null value becomes text through ToString. A missing key or a null value
    /// returns def.
    /// </summary>
    public static string GetString<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, string def = null)
    {
        try
        {
            return dic[key].ToString();
        }
        catch
        {
            return def;
        }
    }
    /// <summary>
    /// Falls back to default(DateTime), which equals DateTime.MinValue.
    /// </summary>
    public static DateTime GetDateTime<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key)
    {
        return GetDateTime(dic, key, default(DateTime));
    }
    /// <summary>
    /// Numeric values are read as ticks, in 100-nanosecond units counted from DateTime.MinValue, so
    /// 10000000 gives one second past it. A negative count throws inside the DateTime constructor
    /// and returns def.
    /// </summary>
    public static DateTime GetDateTime<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, DateTime def)
    {
        try
        {
            object val = dic[key];
            var t = val.GetType();
            if (t == typeof(DateTime))
                return (DateTime)val;
            if (t == typeof(string))
            {
                // Exact formats are tried from most to least precise. The first one matches what
                // SetDateTime writes, so a stored string round-trips to the millisecond. A null
                // provider means the current culture, and text matching none of the formats falls
                // back to the looser DateTime.Parse.
                if (DateTime.TryParseExact((string)val, "yyyy-MM-dd HH:mm:ss.fff", null, System.Globalization.DateTimeStyles.None, out var r))
                    return r;
                if (DateTime.TryParseExact((string)val, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out r))
                    return r;
                if (DateTime.TryParseExact((string)val, "yyyy-MM-dd HH:mm", null, System.Globalization.DateTimeStyles.None, out r))
                    return r;
                if (DateTime.TryParseExact((string)val, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out r))
                    return r;
                return DateTime.Parse((string)val);
            }
            if (t == typeof(int))
                return new DateTime((int)val);
            if (t == typeof(float))
                return new DateTime((long)(float)val);
            // A bool of either value gives tick 0, which is DateTime.MinValue.
            if (t == typeof(bool))
                return new DateTime(0);
            if (t == typeof(byte))
                return new DateTime((byte)val);
            if (t == typeof(short))
                return new DateTime((short)val);
            if (t == typeof(long))
                return new DateTime((long)val);
            if (t == typeof(uint))
                return new DateTime((uint)val);
            if (t == typeof(sbyte))
                return new DateTime((sbyte)val);
            if (t == typeof(ushort))
                return new DateTime((ushort)val);
            if (t == typeof(ulong))
                return new DateTime((long)(ulong)val);
            if (t == typeof(decimal))
                return new DateTime((long)(decimal)val);
            return Convert.ToDateTime(dic[key]);
        }
        catch
        {
            return def;
        }
    }
    /// <summary>
    /// The stored form is chosen from the declared value type TValue, not from what the key
    /// currently holds. Each as cast succeeds because TValue has just been shown to equal the
    /// target type, and an unsupported TValue throws ArgumentException.
    /// </summary>
    public static void SetDateTime<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, DateTime value)
    {
        Type type = typeof(TValue);
        if (type == typeof(DateTime))
        {
            IDictionary<TKey, DateTime> _dic = dic as IDictionary<TKey, DateTime>;
            _dic[key] = value;
        }
        else if (type == typeof(string) || type == typeof(object))
        {
            // String and object dictionaries get the same millisecond format that GetDateTime
            // tries first.
            dic[key] = (TValue)(object)value.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }
        else if (type == typeof(int))
        {
            IDictionary<TKey, int> _dic = dic as IDictionary<TKey, int>;
            // The checked cast makes any tick count outside the int range throw OverflowException,
            // which is not caught here. Ticks grow by 10 million per second, so only instants
            // within about 214 seconds of DateTime.MinValue fit.
            _dic[key] = checked((int)value.Ticks);
        }
        else if (type == typeof(long))
        {
            IDictionary<TKey, long> _dic = dic as IDictionary<TKey, long>;
            _dic[key] = value.Ticks;
        }
        else if (type == typeof(uint))
        {
            IDictionary<TKey, uint> _dic = dic as IDictionary<TKey, uint>;
            // The same rule applies to uint, whose range covers about 429 seconds of ticks.
            _dic[key] = checked((uint)value.Ticks);
        }
        else if (type == typeof(ulong))
        {
            IDictionary<TKey, ulong> _dic = dic as IDictionary<TKey, ulong>;
            // Ticks are never negative, so the ulong cast keeps the value unchanged.
            _dic[key] = (ulong)value.Ticks;
        }
        else if (type == typeof(decimal))
        {
            IDictionary<TKey, decimal> _dic = dic as IDictionary<TKey, decimal>;
            _dic[key] = (decimal)value.Ticks;
        }
        else
            throw new ArgumentException("Not support value type. " + type.FullName);
    }

    /// <summary>
    /// Accepts a Vector3, int or float arrays, lists of int, float, string or object, or a
    /// dictionary with x, y and z entries. Only the first three elements are read. A null value,
    /// any other shape, or a failure such as a list shorter than three returns def.
    /// </summary>
    public static Vector3 GetVector3<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, Vector3 def = default(Vector3))
    {
        try
        {
            var val = dic[key];
            if (val == null)
                return def;
            if (val is Vector3 vec)
                return vec;
            if (val is int[] iarr)
            {
                return new Vector3(iarr[0], iarr[1], iarr[2]);
            }
            if (val is float[] farr)
            {
                return new Vector3(farr[0], farr[1], farr[2]);
            }
            if (val is IList<int> ilist)
            {
                return new Vector3(ilist[0], ilist[1], ilist[2]);
            }
            if (val is IList<float> flist)
            {
                return new Vector3(flist[0], flist[1], flist[2]);
            }
            if (val is IList<string> slist)
            {
                return new Vector3(float.Parse(slist[0]), float.Parse(slist[1]), float.Parse(slist[2]));
            }
            if (val is IList<object> olist)
            {
                // Only the first element's type is checked. If it is a float, the others are cast
                // directly, and a non-float among them throws and returns def; otherwise every
                // element is parsed from its ToString text, so boxed ints or doubles also work.
                if (olist[0] is float)
                    return new Vector3((float)olist[0], (float)olist[1], (float)olist[2]);
                else
                    return new Vector3(float.Parse(olist[0].ToString()), float.Parse(olist[1].ToString()), float.Parse(olist[2].ToString()));
            }
            if (val is IDictionary<string, object> odic)
            {
                // Components come from GetFloat, so a missing or unreadable axis becomes 0 without
                // failing the whole vector.
                return new Vector3(odic.GetFloat("x"), odic.GetFloat("y"), odic.GetFloat("z"));
            }
            return def;
        }
        catch
        {
            return def;
        }
    }
    /// <summary>
    /// Accepts the same shapes as GetVector3 except the int forms, with four components in x, y, z,
    /// w order. This overload has no def parameter, so every miss, null value or failure returns
    /// Quaternion.identity.
    /// </summary>
    public static Quaternion GetQuaternion<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key)
    {
        try
        {
            var val = dic[key];
            if (val is Quaternion vec)
                return vec;
            if (val is IList<float> flist)
            {
                return new Quaternion(flist[0], flist[1], flist[2], flist[3]);
            }
            if (val is IList<string> slist)
            {
                return new Quaternion(float.Parse(slist[0]), float.Parse(slist[1]), float.Parse(slist[2]), float.Parse(slist[3]));
            }
            if (val is IList<object> olist)
            {
                if (olist[0] is float)
                    return new Quaternion((float)olist[0], (float)olist[1], (float)olist[2], (float)olist[3]);
                else
                    return new Quaternion(float.Parse(olist[0].ToString()), float.Parse(olist[1].ToString()), float.Parse(olist[2].ToString()), float.Parse(olist[3].ToString()));
            }
            if (val is IDictionary<string, object> odic)
            {
                return new Quaternion(odic.GetFloat("x"), odic.GetFloat("y"), odic.GetFloat("z"), odic.GetFloat("w"));
            }
            return Quaternion.identity;
        }
        catch
        {
            return Quaternion.identity;
        }
    }
    /// <summary>
    /// Identical to the overload above, except that def replaces Quaternion.identity on each
    /// fallback path.
    /// </summary>
    public static Quaternion GetQuaternion<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, Quaternion def)
    {
        try
        {
            var val = dic[key];
            if (val is Quaternion vec)
                return vec;
            if (val is IList<float> flist)
            {
                return new Quaternion(flist[0], flist[1], flist[2], flist[3]);
            }
            if (val is IList<string> slist)
            {
                return new Quaternion(float.Parse(slist[0]), float.Parse(slist[1]), float.Parse(slist[2]), float.Parse(slist[3]));
            }
            if (val is IList<object> olist)
            {
                if (olist[0] is float)
                    return new Quaternion((float)olist[0], (float)olist[1], (float)olist[2], (float)olist[3]);
                else
                    return new Quaternion(float.Parse(olist[0].ToString()), float.Parse(olist[1].ToString()), float.Parse(olist[2].ToString()), float.Parse(olist[3].ToString()));
            }
            if (val is IDictionary<string, object> odic)
            {
                // As in the other readers, a missing component reads as 0 through GetFloat, and
                // that includes w.
                return new Quaternion(odic.GetFloat("x"), odic.GetFloat("y"), odic.GetFloat("z"), odic.GetFloat("w"));
            }
            return def;
        }
        catch
        {
            return def;
        }
    }

    /// <summary>
    /// A null filter counts every entry. Otherwise only values for which filter returns true are
    /// counted.
    /// </summary>
    public static int Count<K, T>(this IDictionary<K, T> dic, Func<T, bool> filter)
    {
        if (filter == null)
            return dic.Count;
        int count = 0;
        var e = dic.GetEnumerator();
        while (e.MoveNext())
        {
            if (filter(e.Current.Value))
                count++;
        }
        return count;
    }
    /// <summary>
    /// This is an iterator method, so nothing runs until the caller calls MoveNext, and the
    /// dictionary is walked live while the caller iterates. foreach cannot pick it up because of
    /// the extra parameter, so it has to be called explicitly.
    /// </summary>
    public static IEnumerator<T> GetEnumerator<K, T>(this IDictionary<K, T> dic, Func<T, bool> filter)
    {
        var _dic = dic.GetEnumerator();
        while (_dic.MoveNext())
        {
            if (filter(_dic.Current.Value))
                yield return _dic.Current.Value;
        }
    }

    /// <summary>
    /// Adds value to the stored total and returns the new total; a missing key gets value as its
    /// starting amount. For example, with {a: 2}, OpAdd(a, 3) stores and returns 5, and OpAdd(b, 3)
    /// on a missing b stores 3.
    /// </summary>
    public static float OpAdd<K>(this Dictionary<K, float> dict, K key, float value)
    {
        if (dict.TryGetValue(key, out var val))
        {
            val += value;
            dict[key] = val;
        }
        else
            dict[key] = val = value;
        return val;
    }

    /// <summary>
    /// The integer counterpart of the float version, following the same insert-or-accumulate rule.
    /// </summary>
    public static int OpAdd<K>(this Dictionary<K, int> dict, K key, int value)
    {
        if (dict.TryGetValue(key, out var val))
        {
            val += value;
            dict[key] = val;
        }
        else
            dict[key] = val = value;
        return val;
    }
}
