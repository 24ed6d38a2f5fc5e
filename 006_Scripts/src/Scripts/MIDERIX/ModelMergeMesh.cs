/*
 * Combines the skinned renderers of a Model that share a material into one renderer per material.
 * Run groups renderers by sharedMaterial, takes each one's ModelMesh from the parallel
 * input.meshes array, offsets triangle indices and remaps bone indices to the shared input.bones
 * list, then joins each group with MakeMesh. The first renderer of each group is rebound to the
 * merged data, a fresh Mesh, the full bone list and common bind poses, and the others' objects are
 * destroyed.
 */
namespace MIDERIX
{
    using AlvoVel;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using UnityEngine;

    using Pose = UnityEngine.Pose;

    /// <summary>
    /// メッシュの結合処理を行います
    /// </summary>
    public static class ModelMergeMesh
    {
        private const string TAG = nameof(ModelMergeMesh);

        /// <summary>
        /// マージ処理を行います
        /// </summary>
        public static async Task Run(Model input)
        {
            await Task.Delay(0);
            var models = input.renderers
                .GroupBy(rend => rend.sharedMaterial)
                .Select(g => new Model(input.transform, null)
                {
                    renderers = g.ToArray(),
                    avatar = input.avatar,
                    rootBone = input.rootBone,
                    bones = input.bones,
                })
                .ToPList();
            for (int i = 0, iLen = models.Count; i < iLen; i++)
            {
                var md = models[i];
                // input.meshes is indexed in parallel with input.renderers, so a renderer's
                // position gives its mesh data.
                md.meshes = md.renderers
                    .Select(rend => input.meshes[input.renderers.IndexOf(rend)])
                    .ToArray();
            }
            var path2idx = input.bones.ToDictionaryWithIndex(x => x.path);
            for (int i = 0, iLen = models.Count; i < iLen; i++)
            {
                var model = models[i];
                // Both steps edit the group's ModelMesh objects in place and must run before
                // MakeMesh joins them; ChangeBoneIndices also needs each renderer's original
                // bones, which Run overwrites later.
                ChangeVertexIndices(model);
                ChangeBoneIndices(model, path2idx);
            }
            input.renderers = new SkinnedMeshRenderer[models.Count];
            input.meshes = new ModelMesh[models.Count];
            for (int i = 0, iLen = models.Count; i < iLen; i++)
            {
                var model = models[i];
                input.renderers[i] = model.renderers[0];
                input.meshes[i] = MakeMesh(model);
                input.meshes[i].model = input;
            }
            var bones = input.bones.Select(bone => bone.transform).ToArray();
            // One bind pose set serves every merged mesh because each renderer receives the same
            // input.bones list.
            var bindposes = MakeBindposes(input, input.bones);
            await Task.Yield();
            for (int i = 0, iLen = models.Count; i < iLen; i++)
            {
                var model = models[i];
                input.meshes[i].bindposes = bindposes;
                input.meshes[i].mesh = new Mesh();
                input.meshes[i].mesh.name = "GeneratedMesh";
                input.renderers[i].sharedMesh = input.meshes[i].mesh;
                input.renderers[i].bones = bones;
                input.renderers[i].rootBone = model.rootBone.transform;
                // Starting at 1 keeps the renderer that now holds the merged mesh.
                for (int k = 1, kLen = model.renderers.Length; k < kLen; k++)
                {
                    model.renderers[k].gameObject.Destroy();
                }
            }
        }
        //メッシュの結合に応じて、頂点インデックスを変更
        private static void ChangeVertexIndices(Model model)
        {
            //このラインで、メッシュを結合した際の、頂点インデックスのオフセットを取得
            //このオフセットを足してやることで、n個目のメッシュの頂点を指定
            var orgVertexIdx = 0;
            // Example: meshes of 100 and 50 vertices; the second mesh's triangle index 3 becomes
            // 103, pointing past the first mesh's vertices once they are joined.
            for (var i = 0; i < model.meshes.Length; i++)
            {
                var mesh = model.meshes[i];
                for (var t = 0; t < mesh.triangles.Length; t++)
                {
                    mesh.triangles[t] += orgVertexIdx;
                }
                orgVertexIdx += mesh.vertices.Length;
            }
        }

        private static Matrix4x4[] MakeBindposes(Model model, IList<ModelBone> newBones)
        {
            var binds = new Matrix4x4[newBones.Count];
            for (var i = 0; i < binds.Length; i++)
            {
                binds[i] = newBones[i].worldToLocalMatrix * model.transform.localToWorldMatrix;
            }
            return binds;
        }

        /// <summary>
        /// Converts each influence from an index into its renderer's own bones array to an index
        /// into the shared list, via transform, then path, then path2idx. Zero-weight influences
        /// keep their old index, and a renderer bone missing from model.bones makes the lookup
        /// throw.
        /// </summary>
        private static void ChangeBoneIndices(Model model, Dictionary<string, int> path2idx)
        {
            //このボーンの配列indexじゃなく、親からのパスが欲しい
            var path = model.bones.ToDictionary(bone => bone.transform, bone => bone.path);
            for (var i = 0; i < model.meshes.Length; i++)
            {
                var mesh = model.meshes[i];
                var smr = model.renderers[i];
                for (var t = 0; t < mesh.boneWeights.Length; t++)
                {
                    var weight = mesh.boneWeights[t];
                    //mesh.bonesから、ModelBone[]でのインデックスを取得して、パスを求める
                    //そのパスから、マージ後のModelBone[]配列でのインデックスを求める
                    if (weight.weight0 > 0)
                        weight.boneIndex0 = path2idx[path[smr.bones[weight.boneIndex0]]];
                    if (weight.weight1 > 0)
                        weight.boneIndex1 = path2idx[path[smr.bones[weight.boneIndex1]]];
                    if (weight.weight2 > 0)
                        weight.boneIndex2 = path2idx[path[smr.bones[weight.boneIndex2]]];
                    if (weight.weight3 > 0)
                        weight.boneIndex3 = path2idx[path[smr.bones[weight.boneIndex3]]];
                    // BoneWeight is a struct, so the edited copy has to be written back.
                    mesh.boneWeights[t] = weight;
                }
            }
        }

        /// <summary>
        /// All world poses are recorded before any reset because resetting a parent moves its
        /// children in world space; the recorded positions and rotations are reapplied afterwards.
        /// </summary>
        private static void NormalizeBones(Model model)
        {
            var bones = model.bones;
            using (var poses = bones.Select(b => new Pose(b.transform.position, b.transform.rotation)).ToPList())
            {
                for (int i = 0, iLen = bones.Count; i < iLen; i++)
                {
                    var bone = bones[i];
                    bone.transform.ResetLocal();
                }
                for (int i = 0, iLen = bones.Count; i < iLen; i++)
                {
                    var bone = bones[i];
                    bone.transform.SetPositionAndRotation(poses[i]);
                }
            }
        }
        private static ModelMesh MakeMesh(Model model)
        {
            var ms = model.meshes;
            var ret = new ModelMesh();
            // Meshes lacking a channel are padded with fill, one value per vertex, so the channel
            // stays aligned with the joined vertices; if no mesh has it, it stays empty. Example:
            // a 100-vertex mesh with colors and a 50-vertex one without give 150 colors, the last
            // 50 white.
            T[] Merge<T>(System.Func<ModelMesh, T[]> get, T fill) => ms.All(v => get(v).Length == 0) ? new T[0]
                : ms.Select(v => get(v).Length != 0 ? get(v) : Enumerable.Repeat(fill, v.vertices.Length).ToArray()).BlockMerge();
            ret.vertices = ms.Select(v => v.vertices).BlockMerge();
            ret.normals = ms.Select(v => v.normals).BlockMerge();
            ret.tangents = Merge(v => v.tangents, default);
            ret.uv = new Vector2[ModelMesh.UV_COUNT][];
            for (int i = 0; i < ret.uv.Length; i++)
            {
                ret.uv[i] = Merge(v => v.uv[i], default);
            }
            ret.colors = Merge(v => v.colors, Color.white);
            // Triangles were already offset and bone weights already remapped to shared indices,
            // so these channels need no padding.
            ret.triangles = ms.Select(v => v.triangles).BlockMerge();
            ret.boneWeights = ms.Select(v => v.boneWeights).BlockMerge();
            return ret;
        }
    }
}
