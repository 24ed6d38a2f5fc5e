// Stand-in for UnityEngine's renderers and mesh filter: components that keep their materials; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        /// <summary>The renderer's box in world space: its mesh's bounds when it has one, else a point at its position.</summary>
        public Bounds bounds
        {
            get
            {
                var mesh = (this as SkinnedMeshRenderer)?.sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh;
                var vertices = mesh?.vertices;
                if (vertices == null || vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds(transform.TransformPoint(vertices[0]), Vector3.zero);
                foreach (var v in vertices) b.Encapsulate(new Bounds(transform.TransformPoint(v), Vector3.zero));
                return b;
            }
        }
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
        /// <summary>This renderer's own first material: the shared one is copied for it on first use, as Unity does.</summary>
        public Material material
        {
            get => m_Materials.Length > 0 ? materials[0] : null;
            set
            {
                if (value != null) value.m_Owner = this;
                sharedMaterial = value;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] m_Bones = new Transform[0];

        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get => (Transform[])m_Bones.Clone(); set => m_Bones = value != null ? (Transform[])value.Clone() : new Transform[0]; }

        /// <summary>The mesh skinned by the bones' current pose, in this renderer's space at scale 1; no bone weights or bind poses.</summary>
        public void BakeMesh(Mesh mesh)
        {
            var src = sharedMesh;
            Vector3[] v = src.vertices, n = src.normals;
            Vector4[] t = src.tangents;
            BoneWeight[] weights = src.boneWeights;
            var binds = src.bindposes;
            var toLocal = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            var skin = new Matrix4x4[m_Bones.Length];
            for (int i = 0; i < skin.Length && i < binds.Length; i++)
                if (m_Bones[i] != null) skin[i] = toLocal * m_Bones[i].localToWorldMatrix * binds[i];
            for (int i = 0; i < weights.Length && i < v.Length; i++)
            {
                var w = weights[i];
                var m = new Matrix4x4();
                foreach (var (index, weight) in new[] { (w.boneIndex0, w.weight0), (w.boneIndex1, w.weight1), (w.boneIndex2, w.weight2), (w.boneIndex3, w.weight3) })
                    if (weight > 0f && index < skin.Length)
                        for (int k = 0; k < 16; k++) m[k % 4, k / 4] += skin[index][k % 4, k / 4] * weight;
                v[i] = m.MultiplyPoint3x4(v[i]);
                if (i < n.Length) n[i] = m.MultiplyVector(n[i]).normalized;
                if (i < t.Length) { var d = m.MultiplyVector(new Vector3(t[i].x, t[i].y, t[i].z)).normalized; t[i] = new Vector4(d.x, d.y, d.z, t[i].w); }
            }
            mesh.vertices = v;
            mesh.normals = n;
            mesh.tangents = t;
            mesh.colors = src.colors;
            mesh.uv = src.uv;
            mesh.uv2 = src.uv2;
            mesh.uv3 = src.uv3;
            mesh.uv4 = src.uv4;
            mesh.triangles = src.triangles;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
