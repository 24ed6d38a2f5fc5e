// Stand-in for UnityEngine.Profiling.Profiler: the samples are marks for the editor's profiler; nothing is recorded.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}
