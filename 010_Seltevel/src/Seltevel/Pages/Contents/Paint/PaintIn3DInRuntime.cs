using AlvoVel;
using PaintIn3D;
using UnityEngine;

namespace Seltevel
{
    /// <summary>
    /// Makes the renderers of a model paintable at run time: each gets a copy of its item's texture to paint into
    /// (shown on its material) and a unit box around it to hit; BakeTexture hands back what was painted.
    /// </summary>
    public static class PaintIn3DInRuntime
    {
        public class PaintInfo
        {
            public Renderer renderer;
            public TextureInstance item;
            P3dPaintableTexture paintable;

            internal void Generate()
            {
                var source = item.UnityObject.Value as Texture2D ?? renderer.sharedMaterial?.mainTexture as Texture2D;
                var texture = new Texture2D(source != null ? source.width : 64, source != null ? source.height : 64) { name = item.AssetPath.Value };
                if (source != null) texture.SetPixels(source.GetPixels());
                texture.Apply();

                renderer.material.mainTexture = texture;
                renderer.gameObject.GetComponentOrAdd<BoxCollider>();
                paintable = renderer.gameObject.GetComponentOrAdd<P3dPaintableTexture>();
                paintable.Texture = texture;
            }

            /// <summary>The painted texture, as it is now.</summary>
            public Texture2D BakeTexture()
            {
                var baked = new Texture2D(paintable.Texture.width, paintable.Texture.height) { name = paintable.Texture.name };
                baked.SetPixels(paintable.Texture.GetPixels());
                baked.Apply();
                return baked;
            }
        }

        public static void Generate(GameObject root, PList<PaintInfo> paints)
        {
            foreach (var paint in paints) paint.Generate();
        }
    }
}
