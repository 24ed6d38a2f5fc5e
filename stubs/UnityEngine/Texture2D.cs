// Stand-in for UnityEngine.Texture and Texture2D: pixels kept in memory; what the screen would give is blank.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5,
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        /// <summary>Pixels are kept in memory, so every texture can be read.</summary>
        public virtual bool isReadable => true;
    }

    public partial class Texture2D : Texture
    {
        Color[] m_Pixels;

        public TextureFormat format { get; }

        /// <summary>A small black texture.</summary>
        public static Texture2D blackTexture
        {
            get
            {
                var black = new Texture2D(4, 4);
                for (int i = 0; i < black.m_Pixels.Length; i++) black.m_Pixels[i] = Color.black;
                return black;
            }
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            m_Pixels = new Color[width * height];
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge, unlike Unity, where the
        /// texture's wrap mode decides between clamping and repeating.
        /// </summary>
        public Color GetPixel(int x, int y) => m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color;
        }

        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        public void SetPixels(Color[] colors) => m_Pixels = (Color[])colors.Clone();

        /// <summary>Copies from the screen, which the stand-in does not draw: the region becomes blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.clear);
        }

        public void Apply() { }

        internal void SetSize(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color[width * height];
        }
    }
}
