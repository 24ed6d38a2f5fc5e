// Stand-in for UnityEngine.LayerMask: a bit per layer, and the names of Unity's built-in layers.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>The layer of the name, or -1: only the built-in layers are named.</summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
    }
}
