/*
 * Tracks the live loading handles of one tracker and reports whether any remain and how far they
 * have got together. Take draws a handle from a pool shared by every tracker, resets its fields,
 * stamps its creation time and frame, and attaches it. Disposing the handle calls Detach, which
 * marks it complete, removes it and returns it to the pool. Both steps raise their event after the
 * lock has been released.
 */
using System;
using System.Collections.Generic;
using AlvoVel;
using UnityEngine;

namespace LoadingProcess
{
    public class LoadingProcessSystemImpl
    {
        // 实现者事件
        internal event Action<LoadingProcessSystemImpl> onAttach;
        internal event Action<LoadingProcessSystemImpl> onRelease;

        // 加载句柄列表
        internal List<LoadingHandle> loadings = new List<LoadingHandle>();
        
        internal void Attach(LoadingHandle o)
        {
            lock (loadings)
            {
                o.impl = this;
                loadings.Add(o);
            }

            onAttach?.Invoke(this);
        }

        internal void Detach(LoadingHandle o)
        {
            // Type -1 marks a handle that has already been returned, so a second Dispose does
            // nothing.
            if(o.Type == -1) return;
            lock (loadings)
            {
                // The handle is marked complete before it is removed from the list.
                o.Current = o.Total;
                o.impl = null;
                loadings.Remove(o);
            }
            pool.Release(o);
            o.Type = -1;
            onRelease?.Invoke(this);
        }
        
        /// <summary>
        /// 加载句柄数量
        /// </summary>
        public int Count => loadings.Count;

        /// <summary>
        /// 取得一个加载
        /// </summary>
        /// <param name="order">排序用数据</param>
        /// <param name="name">加载名称</param>
        /// <param name="description">加载过程说明</param>
        /// <param name="total">加载总数</param>
        /// <returns></returns>
        public LoadingHandle Take(object order, string name, string description = null, int total = 100)
        {
            var o = pool.Take();
            // Setting 0 clears the -1 left by an earlier release, so Detach will accept this
            // handle again.
            o.Type = 0;
            o.Order = order;
            o.Name = name;
            o.Description = description;
            o.Total = total;
            o.Current = 0;
            o.Time = Time.time;
            o.Frame = Time.frameCount;
            Attach(o);
            return o;
        }

        /// <summary>
        /// 系统正在加载中
        /// </summary>
        public bool IsLoading()
        {
            return loadings.Count > 0;
        }

        /// <summary>
        /// 加载模块的加载进度
        /// </summary>
        public float GetProgress()
        {
            // Sums over all live handles. No handles, or a zero total, counts as finished; for
            // example, handles at 30/100 and 20/50 give 50/150, about 0.33.
            if (loadings.Count == 0) return 1;
            long total = 0, current = 0;
            lock (loadings)
            {
                for (int i = 0, imax = loadings.Count; i < imax; ++i)
                {
                    var o = loadings[i];
                    total += o.Total;
                    current += o.Current;
                }
            }

            if (total == 0) return 1;
            if (current == total) return 1;
            return (float)current / total;
        }

        /// <summary>
        /// 取得加载句柄列表的副本
        /// </summary>
        public PList<LoadingHandle> GetHandles()
        {
            lock (loadings)
            {
                // The copy is made under the lock, so callers can iterate over it while handles
                // are being attached or detached.
                return loadings.ToPList();
            }
        }
        
        /// <summary>
        /// The pool is static, so a handle released by one tracker can be reused by another.
        /// </summary>
        internal static LoadingHandlePool pool = new LoadingHandlePool();
    }
}
