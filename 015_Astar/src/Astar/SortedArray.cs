/*
 * A fixed-capacity buffer reused across Init calls: Init grows it to size if needed, never shrinks
 * it, and resets the count. Add and AddRange append in call order and throw past capacity.
 */
using System;
using UnityEngine;

namespace AlvoVel.Astar
{
    /// <summary>
    /// 어차피 해당 값을 정렬된 상태로 추가하기때문에, 정렬된 것으로 취급합니다.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SortedArray<T> where T : SortedItem
    {
        T[] array;
        int length;
        public void Init(int size)
        {
            if (array == null) array = new T[size];
            else if (array.Length < size) Array.Resize(ref array, size);
            length = 0;
        }

        public void Add(T item)
        {
            array[length++] = item;
        }

        public void AddRange(T[] items)
        {
            Array.Copy(items, 0, array, length, items.Length);
            length += items.Length;
        }
    }
}
