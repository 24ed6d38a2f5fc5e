// Stand-in for UnityEngine.Material and Shader: a material keeps its shader, main texture and the properties it is given; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        [NonSerialized] internal Renderer m_Owner;
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            name = source.name;
            renderQueue = source.renderQueue;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
        }

        /// <summary>The stand-in's shaders declare the properties that have been set on the material.</summary>
        public bool HasProperty(string name) => m_Colors.ContainsKey(name);
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out var color) ? color : default;
    }
}
