// Stand-in for UnityEngine's Graphics, GL, Display and LayoutRebuilder calls: nothing is drawn or laid out.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public class Display
    {
        /// <summary>The one display.</summary>
        public static Display[] displays { get; } = { new Display() };
    }
}

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
