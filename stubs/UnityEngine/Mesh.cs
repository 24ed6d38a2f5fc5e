// Stand-in for UnityEngine.Mesh and BoneWeight: mesh data kept in memory (arrays copied in and out, as Unity does); nothing is uploaded or drawn.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct BoneWeight
    {
        public int boneIndex0;
        public int boneIndex1;
        public int boneIndex2;
        public int boneIndex3;
        public float weight0;
        public float weight1;
        public float weight2;
        public float weight3;
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices, m_Normals;
        Vector4[] m_Tangents;
        Color[] m_Colors;
        Vector2[] m_Uv, m_Uv2, m_Uv3, m_Uv4;
        int[] m_Triangles;
        BoneWeight[] m_BoneWeights;
        Matrix4x4[] m_Bindposes;

        public Mesh() { name = ""; }

        /// <summary>A copy of the array, empty when the channel is absent.</summary>
        static T[] Out<T>(T[] a) => a != null ? (T[])a.Clone() : new T[0];
        static T[] In<T>(T[] a) => a != null ? (T[])a.Clone() : null;

        public Vector3[] vertices { get => Out(m_Vertices); set => m_Vertices = In(value); }
        public Vector3[] normals { get => Out(m_Normals); set => m_Normals = In(value); }
        public Vector4[] tangents { get => Out(m_Tangents); set => m_Tangents = In(value); }
        public Color[] colors { get => Out(m_Colors); set => m_Colors = In(value); }
        public Vector2[] uv { get => Out(m_Uv); set => m_Uv = In(value); }
        public Vector2[] uv2 { get => Out(m_Uv2); set => m_Uv2 = In(value); }
        public Vector2[] uv3 { get => Out(m_Uv3); set => m_Uv3 = In(value); }
        public Vector2[] uv4 { get => Out(m_Uv4); set => m_Uv4 = In(value); }
        public int[] triangles { get => Out(m_Triangles); set => m_Triangles = In(value); }
        public BoneWeight[] boneWeights { get => Out(m_BoneWeights); set => m_BoneWeights = In(value); }
        public Matrix4x4[] bindposes { get => Out(m_Bindposes); set => m_Bindposes = In(value); }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>A mesh's index size (files import the namespace).</summary>
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}
