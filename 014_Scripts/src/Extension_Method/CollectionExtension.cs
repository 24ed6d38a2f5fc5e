using System;
using AlvoVel;
using System.Collections.Generic;
using System.Linq;

public static class CollectionExtension
{
    /// <summary>The item at the index, or def when the index is outside the list.</summary>
    public static T TryGet<T>(this IList<T> list, int index, T def = default)
    {
        return index >= 0 && index < list.Count ? list[index] : def;
    }

    /// <summary>Sets the item at the index, growing the list with defaults as needed.</summary>
    public static void Put<T>(this IList<T> list, int index, T value)
    {
        while (list.Count <= index) list.Add(default);
        list[index] = value;
    }

    /// <summary>Adds the item unless the list holds it; says whether it was added.</summary>
    public static bool AddIfHaveNot<T>(this IList<T> list, T value)
    {
        if (list.Contains(value)) return false;
        list.Add(value);
        return true;
    }

    /// <summary>Whether an item matches.</summary>
    public static bool Contains<T>(this IList<T> list, Func<T, bool> match)
    {
        return list.Any(match);
    }

    /// <summary>Removes and returns the last item, or default when empty.</summary>
    public static T TryPop<T>(this IList<T> list)
    {
        if (list.Count == 0) return default;
        var last = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
        return last;
    }

    /// <summary>The last item, or default when empty.</summary>
    public static T GetLast<T>(this IList<T> list)
    {
        return list.Count > 0 ? list[list.Count - 1] : default;
    }

    /// <summary>The item at the index brought into the list's range.</summary>
    public static T GetClamp<T>(this IList<T> list, int index)
    {
        return list[index < 0 ? 0 : index >= list.Count ? list.Count - 1 : index];
    }

    /// <summary>One of the items at random, or default when there are none (or no list).</summary>
    public static T ToRandom<T>(this IEnumerable<T> items)
    {
        if (items == null) return default;
        var list = items as IList<T> ?? items.ToList();
        return list.Count == 0 ? default : list[list.Count.RandomFromZero()];
    }

    /// <summary>A shallow copy of the array.</summary>
    public static T[] CloneArray<T>(this T[] array)
    {
        return (T[])array.Clone();
    }

    /// <summary>The items as they are now (copied under the list's lock), enumerated from a pooled copy.</summary>
    public static IEnumerable<T> ToListPoolLockEnumerable<T>(this List<T> list)
    {
        AlvoVel.PList<T> copy;
        lock (list) copy = list.ToPList();
        using (copy)
            foreach (var item in copy) yield return item;
    }

    /// <summary>Removes and returns the item at the index.</summary>
    public static T Pop<T>(this IList<T> list, int index)
    {
        var item = list[index];
        list.RemoveAt(index);
        return item;
    }

    /// <summary>Null or without items.</summary>
    public static bool IsEmpty<T>(this ICollection<T> collection)
    {
        return collection == null || collection.Count == 0;
    }

    /// <summary>Not null, with items.</summary>
    public static bool IsExists<T>(this ICollection<T> collection)
    {
        return collection != null && collection.Count > 0;
    }

    /// <summary>A copy of the array with the item added at the end.</summary>
    public static T[] Add<T>(this T[] array, T item)
    {
        var copy = new T[(array?.Length ?? 0) + 1];
        array?.CopyTo(copy, 0);
        copy[copy.Length - 1] = item;
        return copy;
    }

    /// <summary>A copy of the array without the item at the index.</summary>
    public static T[] RemoveAt<T>(this T[] array, int index)
    {
        var copy = new T[array.Length - 1];
        Array.Copy(array, 0, copy, 0, index);
        Array.Copy(array, index + 1, copy, index, array.Length - index - 1);
        return copy;
    }

    public static bool Contains<T>(this T[] array, T value)
    {
        return Array.IndexOf(array, value) >= 0;
    }

    /// <summary>A dictionary of the items by key, leaving out null items and null keys.</summary>
    public static Dictionary<K, T> ToDictionaryIgnoreNull<K, T>(this IEnumerable<T> items, Func<T, K> keySelector)
    {
        var dict = new Dictionary<K, T>();
        foreach (var item in items)
        {
            if (item == null) continue;
            var key = keySelector(item);
            if (key != null) dict[key] = item;
        }
        return dict;
    }

    public static void AddRangeIfHaveNot<T>(this IList<T> list, IEnumerable<T> items)
    {
        foreach (var item in items)
            list.AddIfHaveNot(item);
    }

    public static void Swap<T>(this IList<T> list, int i, int j)
    {
        var t = list[i];
        list[i] = list[j];
        list[j] = t;
    }

    public static int IndexOf<T>(this T[] array, T item)
    {
        return Array.IndexOf(array, item);
    }

    /// <summary>Each item's key to the item's index.</summary>
    public static Dictionary<K, int> ToDictionaryWithIndex<T, K>(this IEnumerable<T> items, Func<T, K> key)
    {
        var dict = new Dictionary<K, int>();
        var index = 0;
        foreach (var item in items)
            dict[key(item)] = index++;
        return dict;
    }

    /// <summary>The arrays one after another, in one array.</summary>
    public static T[] BlockMerge<T>(this IEnumerable<T[]> blocks)
    {
        return blocks.SelectMany(block => block).ToArray();
    }
}

/// <summary>An item that says whether a key names it (for LastPopEx).</summary>
public interface IListExCondition<TKey>
{
    bool IsMatch(TKey key);
}

public static class ListExConditionExtension
{
    /// <summary>Removes and returns the last item the key names, or default when none does.</summary>
    public static T LastPopEx<T, TKey>(this IList<T> list, TKey key) where T : IListExCondition<TKey>
    {
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (!list[i].IsMatch(key)) continue;
            var item = list[i];
            list.RemoveAt(i);
            return item;
        }
        return default;
    }
}
