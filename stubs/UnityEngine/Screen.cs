// Stand-in for UnityEngine.Screen: the figures of a desktop display.
namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>Dots per inch of a standard desktop display.</summary>
        public static float dpi => 96f;
        public static int width => 1920;
        public static int sleepTimeout { get; set; } = -2;
    }
}
