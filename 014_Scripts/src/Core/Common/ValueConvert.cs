/*
 * A registry of converter lambdas keyed by the (from, to) type pair, filled with string and
 * primitive pairs before first use. Find tries identity first, then string and enum, then the
 * dictionary. Convert throws when no converter is found, while TryConvert returns false when none
 * is found or on a format, overflow or argument error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AlvoVel
{
    /// <summary>
    /// Converters between value types, by (from, to) type pair: strings to and from the primitives and enums
    /// (invariant culture), and the pairs added with AddConverter.
    /// </summary>
    public static class ValueConvert
    {
        static readonly Dictionary<(Type, Type), Func<object, object>> converters = new Dictionary<(Type, Type), Func<object, object>>();

        static ValueConvert()
        {
            foreach (var type in new[] { typeof(bool), typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
                typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal), typeof(char) })
            {
                var t = type;
                // The invariant culture makes "1.5" read as 1.5 on any device locale; "abc" to int
                // throws FormatException.
                converters[(typeof(string), t)] = v => System.Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
                converters[(t, typeof(string))] = v => System.Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        public static void AddConverter<A, B>(Func<A, B> convert, Func<B, A> convertBack)
        {
            lock (converters)
            {
                // Registers both directions, replacing any existing pair, including the built-in
                // string ones.
                converters[(typeof(A), typeof(B))] = v => convert((A)v);
                converters[(typeof(B), typeof(A))] = v => convertBack((B)v);
            }
        }

        static Func<object, object> Find(Type from, Type to)
        {
            // Identity needs no registration and hands back the same value.
            if (from == to) return v => v;
            // Enum.Parse here is case-sensitive; an unknown name throws ArgumentException, which
            // TryConvert catches.
            if (from == typeof(string) && to.IsEnum) return v => Enum.Parse(to, (string)v);
            if (from.IsEnum && to == typeof(string)) return v => v.ToString();
            // Locked because AddConverter may write while another thread reads.
            lock (converters) return converters.TryGetValue((from, to), out var f) ? f : null;
        }

        public static bool HasConverter(Type from, Type to) => Find(from, to) != null;

        public static object Convert(object value, Type from, Type to)
        {
            var f = Find(from, to);
            if (f == null) throw new InvalidCastException($"No converter from {from} to {to}");
            return f(value);
        }

        public static bool TryConvert(object value, Type from, Type to, out object result)
        {
            var f = Find(from, to);
            try
            {
                // With no converter, result stays null, and the return below gives false.
                result = f?.Invoke(value);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                result = null;
                return false;
            }
            return f != null;
        }

        /// <summary>
        /// Takes the source type from the value itself, so a null value throws
        /// NullReferenceException.
        /// </summary>
        public static T ConvertCast<T>(object value) => (T)Convert(value, value.GetType(), typeof(T));
        public static T ConvertCast<T>(object value, Type from) => (T)Convert(value, from, typeof(T));
    }
}
