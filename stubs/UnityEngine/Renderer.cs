// Stand-in for UnityEngine's renderers and mesh filter: components that keep their state; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;
        [System.NonSerialized] bool m_OwnsMaterial;

        public Material sharedMaterial { get => m_Material; set { m_Material = value; m_OwnsMaterial = false; } }
        /// <summary>This renderer's own material: the shared one is copied on first use, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (m_Material != null && !m_OwnsMaterial) m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                m_OwnsMaterial = true;
                return m_Material;
            }
            set { m_Material = value; m_OwnsMaterial = true; }
        }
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
    }
}
