using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace MINEZA.Utils
{
    /// <summary>
    /// 스레드 전환 / Awaitables that move an async method onto Unity's main thread or off it.
    /// </summary>
    public static class TaskHelper
    {
        static SynchronizationContext s_MainThread;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Init()
        {
            s_MainThread = SynchronizationContext.Current;
        }

        /// <summary>
        /// Continues on the main thread (at once when already there, or when the engine gave no main thread).
        /// </summary>
        public static ThreadAwaiter YieldMainThread()
        {
            var main = s_MainThread;
            return new ThreadAwaiter(main, main == null || SynchronizationContext.Current == main);
        }

        /// <summary>
        /// Continues on a worker thread.
        /// </summary>
        public static ThreadAwaiter YieldMultithread() => new ThreadAwaiter(null, false);

        public readonly struct ThreadAwaiter : INotifyCompletion
        {
            readonly SynchronizationContext m_Context;

            public ThreadAwaiter(SynchronizationContext context, bool completed)
            {
                m_Context = context;
                IsCompleted = completed;
            }

            public bool IsCompleted { get; }
            public ThreadAwaiter GetAwaiter() => this;
            public void GetResult() { }

            public void OnCompleted(Action continuation)
            {
                if (m_Context != null) m_Context.Post(_ => continuation(), null);
                else ThreadPool.QueueUserWorkItem(_ => continuation());
            }
        }
    }
}
