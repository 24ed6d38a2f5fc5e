// Stand-in for UnityEngine.RenderTexture: a render target of a size; nothing is drawn into it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

        public RenderTextureFormat format { get; }
        public int depth { get; }

        /// <summary>
        /// The mip count is ignored, unlike Unity, which gives the texture that many mip levels.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, int mipCount) : this(width, height, depth, format) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>The target the camera draws into and ReadPixels reads; null is the screen.</summary>
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            var found = s_Pool.Find(t => t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
            if (found == null) return new RenderTexture(width, height, depthBuffer, format);
            s_Pool.Remove(found);
            return found;
        }

        public static void ReleaseTemporary(RenderTexture temp) => s_Pool.Add(temp);
    }
}
