using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Seltevel
{
    /// <summary>Await Unity's main thread: the thread and context that TaskHelper.RwTaskUnity() takes.</summary>
    public static class RwTask
    {
        static SynchronizationContext mainContext;
        static int mainThreadId = -1;

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        internal static void Use(SynchronizationContext context)
        {
            mainContext = context;
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>Resumes on the main thread at its next turn, even when already there.</summary>
        public static MainThreadAwaitable YieldMainThread() => new MainThreadAwaitable(false);

        /// <summary>Continues on the main thread: at once when already there.</summary>
        public static MainThreadAwaitable FixMainThread() => new MainThreadAwaitable(true);

        public readonly struct MainThreadAwaitable : INotifyCompletion
        {
            readonly bool stayIfThere;

            public MainThreadAwaitable(bool stayIfThere) { this.stayIfThere = stayIfThere; }

            public MainThreadAwaitable GetAwaiter() => this;
            public bool IsCompleted => mainContext == null || (stayIfThere && IsMainThread);
            public void OnCompleted(Action continuation) => mainContext.Post(_ => continuation(), null);
            public void GetResult() { }
        }
    }

    public static class TaskHelper
    {
        /// <summary>Makes the calling (Unity's main) thread and its context the one RwTask comes back to.</summary>
        public static void RwTaskUnity() => RwTask.Use(SynchronizationContext.Current);

        public static RwTask.MainThreadAwaitable FixMainThread() => RwTask.FixMainThread();
    }
}
