using AlvoVel;

namespace Seltevel
{
    /// <summary>Await Unity's main thread: the thread and context that TaskHelper.RwTaskUnity() takes (CoroutineHelper's).</summary>
    public static class RwTask
    {
        public static bool IsMainThread => CoroutineHelper.IsUnityThread;

        /// <summary>Resumes on the main thread at its next turn, even when already there.</summary>
        public static CoroutineHelper.UnityThreadAwaitable YieldMainThread() => CoroutineHelper.YieldUnityThread();

        /// <summary>Continues on the main thread: at once when already there.</summary>
        public static CoroutineHelper.UnityThreadAwaitable FixMainThread() => CoroutineHelper.FixUnityThreadAsync();
    }

    public static class TaskHelper
    {
        /// <summary>Makes the calling (Unity's main) thread and its context the one RwTask comes back to.</summary>
        public static void RwTaskUnity() => CoroutineHelper.CaptureUnityThread();

        public static CoroutineHelper.UnityThreadAwaitable FixMainThread() => RwTask.FixMainThread();
    }
}
