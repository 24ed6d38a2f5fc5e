using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// Runs coroutines on a hidden object that outlives scenes, and work on the Unity thread from any thread.
    /// </summary>
    public static class CoroutineHelper
    {
        sealed class Runner : MonoBehaviour { }

        static Runner runner;
        static SynchronizationContext unityContext;
        static int unityThreadId;

        internal static bool IsUnityThread => unityContext != null && Thread.CurrentThread.ManagedThreadId == unityThreadId;

        /// <summary>Remembers the Unity thread when the player starts, so that async code can come back to it.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        internal static void CaptureUnityThread()
        {
            unityContext = SynchronizationContext.Current;
            unityThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>Creates the runner and remembers the Unity thread; call it on the Unity thread.</summary>
        public static void Init()
        {
            if (runner) return;
            CaptureUnityThread();
            var go = new GameObject(nameof(CoroutineHelper)) { hideFlags = HideFlags.HideAndDontSave };
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }

        public static Coroutine Start(IEnumerator routine)
        {
            Init();
            return runner.StartCoroutine(routine);
        }

        /// <summary>Runs <paramref name="action"/> on the Unity thread: at once there, else at the next frame.</summary>
        public static Task Run(Action action, CancellationToken cancellationToken = default)
            => Run(() => { action(); return Task.CompletedTask; }, cancellationToken);

        /// <summary>Runs <paramref name="func"/> on the Unity thread; the task ends when the one it returns does.</summary>
        public static Task Run(Func<Task> func, CancellationToken cancellationToken = default)
        {
            if (IsUnityThread)
            {
                try { return func(); }
                catch (Exception e) { return Task.FromException(e); }
            }
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            unityContext.Post(async _ =>
            {
                if (cancellationToken.IsCancellationRequested) { done.TrySetCanceled(); return; }
                try { await func(); done.TrySetResult(true); }
                catch (Exception e) { done.TrySetException(e); }
            }, null);
            return done.Task;
        }

        /// <summary>Awaiting it resumes on the Unity thread later (at the next pump of its queue).</summary>
        public static UnityThreadAwaitable YieldUnityThread() => new UnityThreadAwaitable(false);

        /// <summary>Awaiting it continues on the Unity thread: at once when already there.</summary>
        public static UnityThreadAwaitable FixUnityThreadAsync() => new UnityThreadAwaitable(true);

        public struct UnityThreadAwaitable : INotifyCompletion
        {
            readonly bool stayIfThere;

            public UnityThreadAwaitable(bool stayIfThere) { this.stayIfThere = stayIfThere; }

            public UnityThreadAwaitable GetAwaiter() => this;
            public bool IsCompleted => stayIfThere && IsUnityThread;
            public void OnCompleted(Action continuation) => unityContext.Post(_ => continuation(), null);
            public void GetResult() { }
        }
    }
}
