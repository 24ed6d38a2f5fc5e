/*
 * Welds near-duplicate vertices in each mesh of a model and rewrites the mesh arrays in place. For
 * each vertex not yet absorbed, Run scans all later vertices and joins those whose position,
 * normal and every non-empty UV channel fall within the tolerances. Two index maps link old and
 * new vertices: idxBef2aft gives each old index its new one for remapping triangles, and
 * idxAft2bef records which old vertex supplies a new vertex's tangent, colour, UVs and bone
 * weight. The comparison is pairwise, so time grows with the square of the vertex count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlvoVel;
using UnityEngine;

namespace MIDERIX
{
    public static class ModelMergeVertex
    {
        private const string TAG = "ModelMergeVertex";

        public static async Task Run(Model model, float distance = 0.0001f, float uvDistance = 0.0001f, float normalAngle = 5)
        {
            int deleteVertex = 0;
            int totalVertex = 0;
            for (int mi = 0, iLen = model.meshes.Length; mi < iLen; mi++)
            {
                ModelMesh mesh = model.meshes[mi];

                // Turns normalAngle into a distance between normals for the check below; it
                // depends only on normalAngle, so it is the same for every mesh.
                float normalDist = Vector3.Distance(Quaternion.Euler(normalAngle, 0, 0).Forward(1f), Vector3.forward);

                List<Vector3> vertices = new List<Vector3>(mesh.vertices.Length);
                List<Vector3> normals = new List<Vector3>(mesh.vertices.Length);

                int[] idxBef2aft = new int[mesh.vertices.Length];
                int[] idxAft2bef = new int[mesh.vertices.Length];

                // int.MinValue marks an old vertex that has no new index yet; 0 or more means it
                // is already placed or merged into an earlier vertex.
                for (int i = 0; i < idxBef2aft.Length; i++) idxBef2aft[i] = int.MinValue;

                AverageCalcVector3 normalCalc = new AverageCalcVector3(mesh.vertices.Length / 3);

                for (int i = 0; i < mesh.vertices.Length; i++)
                {
                    // Vertices absorbed into an earlier group are skipped so they add no new
                    // vertex.
                    if (idxBef2aft[i] >= 0) continue;

                    normalCalc.Clear();
                    normalCalc.Push(mesh.normals[i]);

                    for (int j = i + 1; j < mesh.vertices.Length; j++)
                    {
                        if (Vector3.Distance(mesh.vertices[i], mesh.vertices[j]) > distance) continue;
                        if (Vector3.Distance(mesh.normals[i], mesh.normals[j]) > normalDist) continue;

                        bool uvMatched = true;
                        for (int uvIdx = 0; uvIdx < mesh.uv.Length; uvIdx++)
                        {
                            // Empty channels are ignored, so a mesh with no UVs matches on
                            // position and normal alone.
                            if (mesh.uv[uvIdx].Length == 0) continue;
                            if (Vector2.Distance(mesh.uv[uvIdx][i], mesh.uv[uvIdx][j]) > uvDistance)
                            {
                                uvMatched = false;
                                break;
                            }
                        }
                        if (!uvMatched) continue;

                        // The match takes the index that i is about to receive, since i is added
                        // right after this loop.
                        idxBef2aft[j] = vertices.Count;

                        normalCalc.Push(mesh.normals[j]);
                    }
                    idxBef2aft[i] = vertices.Count;
                    // The new vertex keeps i's position and attributes, with the normalCalc result
                    // over the group's normals. With vertices 0 and 2 matching and 1 apart, the
                    // maps become 0→0, 1→1 and 2→0, so triangle (0,1,2) becomes (0,1,0).
                    idxAft2bef[vertices.Count] = i;

                    vertices.Add(mesh.vertices[i]);
                    normals.Add(normalCalc.Average());
                }

                int vLen = vertices.Count;

                // Optional arrays that were empty stay empty; the rest are sized to the new vertex
                // count.
                Vector4[] tangents = new Vector4[mesh.tangents.Length != 0 ? vLen : 0];
                Color[] colors = new Color[mesh.colors.Length != 0 ? vLen : 0];
                BoneWeight[] boneWeights = new BoneWeight[vLen];
                Vector2[][] uv = new Vector2[mesh.uv.Length][];
                for (int i = 0; i < uv.Length; i++) uv[i] = new Vector2[mesh.uv[i].Length != 0 ? vLen : 0];

                for (int i = 0; i < vLen; i++)
                {
                    if (tangents.Length != 0) tangents[i] = mesh.tangents[idxAft2bef[i]];
                    if (colors.Length != 0) colors[i] = mesh.colors[idxAft2bef[i]];

                    for (int j = 0; j < uv.Length; j++)
                    {
                        if (uv[j].Length != 0) uv[j][i] = mesh.uv[j][idxAft2bef[i]];
                    }

                    // Bone weights are copied without a length check, so mesh.boneWeights must
                    // hold one entry per old vertex.
                    boneWeights[i] = mesh.boneWeights[idxAft2bef[i]];
                }

                for (int i = 0; i < mesh.triangles.Length; i++)
                {
                    // Every old index has a new one here, because each vertex either starts a
                    // group or was absorbed into one.
                    mesh.triangles[i] = idxBef2aft[mesh.triangles[i]];
                }

                // Adds the new count minus the old, so deleteVertex goes negative by the number of
                // vertices removed.
                deleteVertex += vertices.Count - mesh.vertices.Length;
                totalVertex += mesh.vertices.Length;
                mesh.vertices = vertices.ToArray();
                mesh.normals = normals.ToArray();
                mesh.tangents = tangents;
                mesh.colors = colors;
                mesh.boneWeights = boneWeights;
                mesh.uv = uv;
            }
        }
    }
}
