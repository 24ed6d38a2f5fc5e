using System;
using System.Collections.Generic;

namespace AlvoVel
{
    /// <summary>
    /// Marks a list element that goes back to its pool when the list holding it is released.
    /// </summary>
    public interface IPListDisposable
    {
        void Dispose();
    }

    /// <summary>
    /// Releases PLists to their ListPool and clears every pool that has been used.
    /// </summary>
    public static class ListPoolHelper
    {
        internal static readonly object LOCK = new object();
        internal static List<Action> clearEvent = new List<Action>();
        internal static List<Action> clearNullEvent = new List<Action>();

        static ListPoolHelper()
        {
            UnityEngine.SceneManagement.SceneManager.sceneUnloaded += (scene) =>
            {
                ClearNull();
            };
        }

        public static void Release<T>(this PList<T> list) => ListPool<T>.Release(list);

        /// <summary>Empties every pool.</summary>
        public static void Clear()
        {
            lock (LOCK)
            {
                for (int i = 0; i < clearEvent.Count; i++) clearEvent[i]();
            }
        }

        /// <summary>Drops every pool; each registers again on its next Take.</summary>
        public static void ClearNull()
        {
            lock (LOCK)
            {
                for (int i = 0; i < clearNullEvent.Count; i++) clearNullEvent[i]();
                clearEvent.Clear();
                clearNullEvent.Clear();
            }
        }
    }
}
