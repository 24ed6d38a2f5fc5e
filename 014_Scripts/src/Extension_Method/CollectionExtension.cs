using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>List, array and sequence helpers.</summary>
public static class CollectionExtension
{
    /// <summary>Adds the item unless the list holds it; says whether it was added.</summary>
    public static bool AddIfHaveNot<T>(this IList<T> list, T item)
    {
        if (list.Contains(item))
            return false;
        list.Add(item);
        return true;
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
