// Stand-in for UnityEngine's renderers and mesh filter: components that keep their materials; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => m_Materials = new[] { value };
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
        }
        /// <summary>This renderer's own materials: shared ones are copied for it on first use, as Unity does.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                    if (m_Materials[i] != null && m_Materials[i].m_Owner != this)
                        m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)", m_Owner = this };
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
    }
}
