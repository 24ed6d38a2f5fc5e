using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// One pool per closed type: static fields are separate for each T, so every element type has
    /// its own stack and its own size cap.
    /// </summary>
    public class ListPool<T>
    {
        //The maximum number of objects that can be kept in the pool.
        public static int MAXIMUM_POOL_SIZE = 50;

        //The stack of objects to be pulled from instead of continually instantiating new versions.
        private static Stack<PList<T>> pool = new Stack<PList<T>>();
        private static bool init = false;

        /// <summary>
        /// Registers Clear and ClearNull with ListPoolHelper the first time a list of this T is
        /// taken. The helper's shared lock guards the handler lists across all pool types.
        /// </summary>
        private static void Init()
        {
            if (init) return;
            init = true;
            lock (ListPoolHelper.LOCK) 
            {
                ListPoolHelper.clearEvent.Add(Clear);
                ListPoolHelper.clearNullEvent.Add(ClearNull);
            }
        }

        /// <summary>
        /// Get instance from the pool.
        /// If there is no available item in the pool, returns generate instance.
        /// </summary>
        /// <returns>Object instance.</returns>
        [Obsolete("Please Use PList.Take<T>().")]
        public static PList<T> Take()
        {
            return TakeInternal();
        }
        internal static PList<T> TakeInternal()
        {
            lock (pool)
            {
                Init();
                //If the pool is empty, make a new item to return.
                if (pool.Count == 0)
                {
                    return new PList<T>();
                }

                //Return the top of the stack.
                return pool.Pop();
            }
        }

        /// <summary>
        /// Get instance from the pool.
        /// If there is no available item in the pool, returns generate instance.
        /// </summary>
        /// <returns>Object instance.</returns>
        [Obsolete("Please Use PList.Take<T>(def).")]
        public static PList<T> Take(IEnumerable<T> def)
        {
            return TakeInternal(def);
        }
        internal static PList<T> TakeInternal(IEnumerable<T> def)
        {
            lock (pool)
            {
                Init();
                //If the pool is empty, make a new item to return.
                PList<T> list;
                if (pool.Count == 0)
                {
                    list = new PList<T>();
                }
                else
                {
                    //Return the top of the stack.
                    list = pool.Pop();
                }

                // A reused list is always empty here, because Release clears it before pushing. A
                // null def would throw, so ToPList checks for null before calling this.
                list.AddRange(def);

                return list;
            }
        }

        //Add an object back into the pool.
        public static void Release(PList<T> list)
        {
            lock (pool)
            {
                if (pool == null) return;

                if (list.Count > 0)
                {
                    // The first element's type alone decides whether elements are disposed. Later
                    // elements that are not IPListDisposable are skipped. Nested PLists go back to
                    // their own pools this way.
                    if (list[0] is IPListDisposable)
                    {
                        for (int i = 0, m = list.Count; i < m; i++)
                        {
                            var o = list[i] as IPListDisposable;
                            if (o == null)
                            {
                                continue;
                            }
                            o.Dispose();
                        }
                    }

                    list.Clear();
                }

                //Check that the pool hasn't reached the maximum size we will allow.
                if (pool.Count < MAXIMUM_POOL_SIZE)
                {
                    pool.Push(list);
                }
                //Otherwise, allow this instance to be destroyed by the garbage collector since we cant fit it in the pool.
            }
        }

        public static void Clear()
        {
            lock (pool)
            {
                pool.Clear();
            }
        }

        public static void ClearNull()
        {
            lock (pool)
            {
                // Replaces the stack and resets init, so the next take registers with
                // ListPoolHelper again.
                pool = new Stack<PList<T>>();
                init = false;
            }
        }
    }

    public static class PList
    {
        public static PList<T> Take<T>()
        {
            return ListPool<T>.TakeInternal();
        }

        /// <summary>
        /// A null source gives an empty pooled list instead of throwing.
        /// </summary>
        public static PList<T> ToPList<T>(this IEnumerable<T> en)
        {
            if (en == null)
                return ListPool<T>.TakeInternal();
            return ListPool<T>.TakeInternal(en);
        }
    }
}
