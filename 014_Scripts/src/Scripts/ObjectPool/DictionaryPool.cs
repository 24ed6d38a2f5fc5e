/*
 * Keeps one static stack of reusable dictionaries for each key and value type pair. A helper
 * records each pair's callbacks so all pools can be emptied or dropped together. A pool registers
 * itself on its first Take. Every scene unload drops all pools and their registrations, so the
 * next Take starts over.
 */
using System.Collections.Generic;

namespace AlvoVel
{
    public static class DictionaryPoolHelper
    {
        static DictionaryPoolHelper()
        {
            UnityEngine.SceneManagement.SceneManager.sceneUnloaded += (scene) =>
            {
                ClearNull();
            };
        }
        internal static List<System.Action> clearEvent = new List<System.Action>();
        internal static List<System.Action> clearNullEvent = new List<System.Action>();
        public static void Clear()
        {
            for (int i = 0; i < clearEvent.Count; i++) clearEvent[i]();
        }
        public static void ClearNull()
        {
            for (int i = 0; i < clearNullEvent.Count; i++) clearNullEvent[i]();
            // The registration lists are emptied because every pool has just set itself to null
            // and will register again on its next Take.
            clearEvent.Clear();
            clearNullEvent.Clear();
        }

        public static void Release<K, T>(this PDictionary<K, T> list) => DictionaryPool<K, T>.Release(list);
    }
    public class DictionaryPool<K, T>
    {
        public static int MAXIMUM_POOL_SIZE = 50;

        private static Stack<PDictionary<K, T>> pool;

        public static PDictionary<K, T> Take()
        {
            if (pool == null)
            {
                pool = new Stack<PDictionary<K, T>>();
                DictionaryPoolHelper.clearEvent.Add(Clear);
                DictionaryPoolHelper.clearNullEvent.Add(ClearNull);
            }

            if (pool.Count == 0)
            {
                return new PDictionary<K, T>();
            }
            else
            {
                return pool.Pop();
            }
        }

        public static void Release(PDictionary<K, T> list)
        {
            // Before any Take, or after ClearNull, the dictionary is left to the garbage collector
            // rather than pooled.
            if (pool == null) return;

            if (pool.Count < MAXIMUM_POOL_SIZE)
            {
                pool.Push(list);
                list.Clear();
            }
        }

        public static void Clear() => pool.Clear();
        public static void ClearNull() => pool = null;
    }

    public class PDictionary<K, T> : Dictionary<K, T>, System.IDisposable
    {
        /// <summary>
        /// Disposing, as at the end of a using block, returns the dictionary to its pool.
        /// </summary>
        public void Dispose() => DictionaryPoolHelper.Release(this);
    }
}
