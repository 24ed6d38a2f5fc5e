// Stand-in for Texture2D.PackTextures: a texture atlas packed in rows, its pixels copied for real.
using System;
using System.Linq;

namespace UnityEngine
{
    public partial class Texture2D
    {
        /// <summary>
        /// Packs the textures into this texture, resized to the smallest power-of-two atlas that holds them (at most
        /// maximumAtlasSize a side; the textures are halved until they fit), and gives each one's rect in UV space.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
        {
            var order = Enumerable.Range(0, textures.Length).OrderByDescending(i => textures[i].height).ToArray();
            var at = new (int x, int y, int w, int h)[textures.Length];
            // Keeps halving the textures until they fit, so this stub never returns null, unlike
            // Unity's, which gives null when packing fails.
            for (int shrink = 1; ; shrink *= 2)
            {
                for (int size = 1; size <= maximumAtlasSize; size *= 2)
                {
                    int x = 0, y = 0, row = 0, used = 0;
                    bool fits = true;
                    foreach (var i in order)
                    {
                        int w = Math.Max(1, textures[i].width / shrink), h = Math.Max(1, textures[i].height / shrink);
                        if (x > 0 && x + w > size) { x = 0; y += row + padding; row = 0; }
                        if (w > size) { fits = false; break; }
                        at[i] = (x, y, w, h);
                        x += w + padding;
                        row = Math.Max(row, h);
                        used = Math.Max(used, y + h);
                    }
                    if (!fits || used > size) continue;
                    int atlasHeight = 1;
                    while (atlasHeight < used) atlasHeight *= 2;
                    width = size;
                    height = atlasHeight;
                    m_Pixels = new Color[width * height];
                    var rects = new Rect[textures.Length];
                    for (int i = 0; i < textures.Length; i++)
                    {
                        var (ax, ay, w, h) = at[i];
                        for (int py = 0; py < h; py++)
                            for (int px = 0; px < w; px++)
                                m_Pixels[(ay + py) * width + ax + px] = textures[i].GetPixel(px * textures[i].width / w, py * textures[i].height / h);
                        rects[i] = new Rect((float)ax / width, (float)ay / height, (float)w / width, (float)h / height);
                    }
                    return rects;
                }
            }
        }
    }
}
