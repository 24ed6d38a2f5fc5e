using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// Unity's main thread for async code: the main thread's SynchronizationContext, taken when the engine starts.
    /// </summary>
    public static class CoroutineHelper
    {
        static SynchronizationContext s_UnityContext;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void CaptureUnityContext()
        {
            s_UnityContext = SynchronizationContext.Current;
        }

        /// <summary>Continues on the main thread: at once when already there, else at the main thread's next turn.</summary>
        public static UnityThreadAwaiter FixUnityThreadAsync() => new UnityThreadAwaiter(s_UnityContext);

        public readonly struct UnityThreadAwaiter : INotifyCompletion
        {
            readonly SynchronizationContext m_Context;

            public UnityThreadAwaiter(SynchronizationContext context) { m_Context = context; }

            public UnityThreadAwaiter GetAwaiter() => this;
            public bool IsCompleted => m_Context == null || SynchronizationContext.Current == m_Context;
            public void OnCompleted(Action continuation) => m_Context.Post(_ => continuation(), null);
            public void GetResult() { }
        }
    }
}
