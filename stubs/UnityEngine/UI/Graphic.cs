// Stand-in for uGUI's graphics: Graphic, Text, Image, RawImage, the Shadow effect and their assets (Font, Sprite). Nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>
        /// Returns the plain rect in this stub, unlike Unity, which snaps it to pixels on a
        /// pixel-perfect canvas.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : default;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] protected Font m_Font;

        [SerializeField] protected int m_FontSize = 14;
        readonly TextGenerator m_Generator = new TextGenerator();

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        /// <summary>
        /// Always 1 in this stub, unlike Unity, which takes it from the canvas scale factor.
        /// </summary>
        public float pixelsPerUnit => 1f;
        public TextGenerator cachedTextGeneratorForLayout => m_Generator;
        /// <summary>
        /// Only the font size and extents are filled in, unlike Unity, which also sets the font,
        /// alignment, colour and the rest.
        /// </summary>
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings { fontSize = m_FontSize, generationExtents = extents };
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] protected Sprite m_Sprite;
        [SerializeField] protected float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    /// <summary>A graphic's shadow effect: its colour is kept.</summary>
    public class Shadow : UIBehaviour
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
    }
}

namespace UnityEngine
{
    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        /// <summary>No font is rasterised: a font by that name is made.</summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
        /// <summary>The stand-in's one system font.</summary>
        public static string[] GetOSInstalledFontNames() => new[] { "Arial" };
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }
}
