// Stand-in for UnityEngine.Screen: the figures of a portrait phone display at desktop density.
namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>Dots per inch of a standard desktop display.</summary>
        public static float dpi => 96f;
        public static int width => 1080;
        public static int height => 1920;
        /// <summary>The area no notch covers: all of it.</summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
        /// <summary>The screen never dims in the stand-in; the setting is kept.</summary>
        public static int sleepTimeout { get; set; } = -2;
    }
}
