/*
 * Tints every material on the attached Renderer with the product of two colors and shifts each
 * material's render queue by the tint's hue. With usePool on, tinted copies are shared across all
 * ColorRenderers through a static cache counted by reference; otherwise the Renderer's own
 * per-object materials are tinted and later destroyed. SetupOrigin runs before each apply, letting
 * go of the previous copies and putting the original shared materials back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVel
{
    [RequireComponent(typeof(Renderer))]
    public class ColorRenderer : MonoBehaviour
    {
        /// <summary>
        /// Outer key is the source material, inner key is the tint as Color32, so Colors that round
        /// to the same 8-bit channels share one copy.
        /// </summary>
        private static Dictionary<Material, Dictionary<Color32, ColorRendererMaterial>> s_materials = new Dictionary<Material, Dictionary<Color32, ColorRendererMaterial>>();
        /// <summary>
        /// Reverse map from each tinted copy to its cache entry, so Release can find the entry from
        /// the material alone.
        /// </summary>
        private static Dictionary<Material, ColorRendererMaterial> s_instances = new Dictionary<Material, ColorRendererMaterial>();

        public class ColorRendererMaterial
        {
            public Material original;
            public Color color;
            public Material instance;
            /// <summary>
            /// Number of Take calls for this copy not yet matched by Release.
            /// </summary>
            public int referenceCount;
        }

        /// <summary>
        /// Creates the tinted copy on first request and counts one more reference on each call. The
        /// color goes into the first property the material has among _MainColor, _TintColor, _Tint
        /// and _Color; with none, the copy stays untinted. Each result should go back once through
        /// Release.
        /// </summary>
        public static Material Take(Material mat, Color color)
        {
            Dictionary<Color32, ColorRendererMaterial> instances;
            if (!s_materials.TryGetValue(mat, out instances))
            {
                s_materials[mat] = instances = new Dictionary<Color32, ColorRendererMaterial>();
            }

            ColorRendererMaterial cached;
            if (!instances.TryGetValue(color, out cached))
            {//create a new template
                instances[color] = cached = new ColorRendererMaterial();
                cached.original = mat;
                cached.color = color;
                cached.instance = new Material(cached.original);

                //properties mapping
                if (cached.instance.HasProperty("_MainColor"))
                {
                    cached.instance.SetColor("_MainColor", color);
                }
                else if (cached.instance.HasProperty("_TintColor"))
                {
                    cached.instance.SetColor("_TintColor", color);
                }
                else if (cached.instance.HasProperty("_Tint"))
                {
                    cached.instance.SetColor("_Tint", color);
                }
                else if (cached.instance.HasProperty("_Color"))
                {
                    cached.instance.SetColor("_Color", color);
                }

                s_instances[cached.instance] = cached;
            }

            cached.referenceCount++;
            return cached.instance;
           
        }

        /// <summary>
        /// At zero references the entry leaves both maps and the copy is destroyed; null and
        /// materials not made by Take are ignored.
        /// </summary>
        public static void Release(Material mat)
        {
            ColorRendererMaterial cached;
            if (mat != null && s_instances.TryGetValue(mat, out cached))
            {
                cached.referenceCount--;
                if (cached.referenceCount == 0)
                {
                    s_instances.Remove(mat);
                    s_materials[cached.original].Remove(cached.color);
                    Destroy(mat);
                }
            }
        }

        [SerializeField]
        private Color color = Color.white;
        /// <summary>
        /// The setter lets go of the current copies, then stores the value and takes new ones; an
        /// equal value does nothing past Initialize.
        /// </summary>
        public Color Color { get { return color; } set { Initialize(); if(color!=value){SetupOrigin(); color = value; ApplyMaterials();} } }

        [SerializeField]
        private Color color2 = Color.white;
        
        /// <summary>
        /// Component-wise product, e.g. (1, 0.5, 1, 1) times (0.5, 1, 1, 1) gives (0.5, 0.5, 1, 1);
        /// this is what the materials receive.
        /// </summary>
        public Color MixedColor { get { return color * color2; } }
        /// <summary>
        /// Added to each source queue; addQueueRange adds up to addQueueRange - 1 more by hue and
        /// must be nonzero, being the modulus.
        /// </summary>
        [SerializeField]
        private int addQueue = 100;
        [SerializeField]
        private int addQueueRange = 100;
        [SerializeField]
        public bool usePool = true;

        private Renderer rend;
        private Material[] materials;
        /// <summary>
        /// The Renderer's original shared materials, which SetupOrigin puts back.
        /// </summary>
        private Material[] shared;

        private bool init = false;
        /// <summary>
        /// Editor reset: captures the materials and adopts the first material's color as the
        /// starting tint.
        /// </summary>
        private void Reset()
        {
            rend = GetComponent<Renderer>();
            shared = rend.sharedMaterials;
            if (rend.sharedMaterial)
            {
                color = GetSharedMaterialColor();
            }
        }

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Runs once; the Color setter also calls it so a change works before Awake. Without a
        /// Renderer the component removes itself.
        /// </summary>
        public void Initialize()
        {
            if (init) return;
            init = true;
            rend = GetComponent<Renderer>();
            if (!rend)
            {
                DestroyImmediate(this);
                return;
            }
            else shared = rend.sharedMaterials;
        }

        #region base
        void OnEnable()
        {
            Refresh();
        }

        void OnDestroy()
        {
            SetupOrigin();
            materials = null;
            shared = null;
            rend = null;
        }
        #endregion

        private void Refresh()
        {
            SetupOrigin();
            ApplyMaterials();
        }

        /// <summary>
        /// The hue comes from color, not MixedColor: with addQueueRange 100 and h 0.25, (int)(25) %
        /// 100 = 25, so queue 2000 becomes 2000 + 100 + 25 = 2125; h of 1 wraps to 0.
        /// </summary>
        private void ApplyMaterials()
        {
            float h, s, v;
            Color.RGBToHSV(color, out h, out s, out v);
            if (usePool)
            {
                // Reallocated only when the material count changes; null source slots stay null.
                if (materials == null || materials.Length != shared.Length) materials = new Material[shared.Length];
                for (int i = 0; i < materials.Length; i++)
                {
                    if (shared[i])
                    {
                        materials[i] = Take(shared[i], MixedColor);
                        materials[i].renderQueue = shared[i].renderQueue + addQueue + (int)(addQueueRange * h) % addQueueRange;
                    }
                    else
                    {
                        materials[i] = null;
                    }
                }
                rend.materials = materials;
            }
            else
            {
                // Reading Renderer.materials gives this renderer its own copies, tinted in place
                // here and destroyed by SetupOrigin.
                materials = rend.materials;
                for (int i = 0; i < materials.Length; i++)
                {
                    Material m = materials[i];
                    if (m)
                    {
                        if (m.HasProperty("_MainColor"))
                        {
                            m.SetColor("_MainColor", MixedColor);
                        }
                        else if (m.HasProperty("_TintColor"))
                        {
                            m.SetColor("_TintColor", MixedColor);
                        }
                        else if (m.HasProperty("_Tint"))
                        {
                            m.SetColor("_Tint", MixedColor);
                        }
                        else if (m.HasProperty("_Color"))
                        {
                            m.SetColor("_Color", MixedColor);
                        }

                        m.renderQueue = shared[i].renderQueue + addQueue + (int)(addQueueRange * h) % addQueueRange;
                    }
                    else
                    {
                        materials[i] = null;
                    }
                }
                rend.materials = materials;
            }
        }

        /// <summary>
        /// Pooled copies are released, null slots being ignored by Release, and own copies
        /// destroyed. With nothing applied yet it only restores the shared materials.
        /// </summary>
        private void SetupOrigin()
        {
            if (materials != null)
            {
                if (usePool)
                {
                    for (int i = 0; i < materials.Length; i++)
                    {
                        Release(materials[i]);
                        materials[i] = null;
                    }
                }
                else
                {
                    for (int i = 0; i < materials.Length; i++)
                    {
                        if (materials[i]) Destroy(materials[i]);
                    }
                }
            }
            rend.sharedMaterials = shared;
        }

        /// <summary>
        /// Adopts the originals' color without applying it; materials stay untinted until the next
        /// Refresh or color change.
        /// </summary>
        public void SetupOriginColor()
        {
            SetupOrigin();
            color = GetSharedMaterialColor();
        }

        /// <summary>
        /// Reads only the first shared material in Take's property order, falling back to the
        /// current color.
        /// </summary>
        public Color GetSharedMaterialColor()
        {
            Material m = shared[0];
            if (m.HasProperty("_MainColor"))
            {
                return m.GetColor("_MainColor");
            }
            else if (m.HasProperty("_TintColor"))
            {
                return m.GetColor("_TintColor");
            }
            else if (m.HasProperty("_Tint"))
            {
                return m.GetColor("_Tint");
            }
            else if (m.HasProperty("_Color"))
            {
                return m.GetColor("_Color");
            }
            return color;
        }
    }
}
