/*
 * Merges skinned-mesh bones into other bones and rebinds each renderer of a Model to the reduced
 * bone list. For every renderer, Run drops the bones any target matches through ContainsSrc and
 * builds a map from each old bone index to a new one, sending matched bones to the index of the
 * target's DestinationPath. It then bakes the current pose into a new Mesh, rewrites bone weights
 * with MakeBoneWeight and bind poses with MakeBindPose, and assigns both. Bone objects of targets
 * flagged IsDeleteBone are destroyed only after the renderer has been rebound.
 */
namespace MIDERIX
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using UnityEngine;

    /// <summary>
    /// ボーンのマージ処理を行います
    /// </summary>
    public static class ModelMergeBone
    {
        private const string TAG = nameof(ModelMergeBone);
        /// <summary>
        /// One merge: the bone at SourcePath and everything under it fold into the bone at
        /// DestinationPath, and IsDeleteBone asks for the folded bone objects to be destroyed
        /// afterwards.
        /// </summary>
        public interface IMergeTarget
        {
            string SourcePath { get; }
            string DestinationPath { get; }
            bool IsDeleteBone { get; }
        }

        /// <summary>
        /// マージ処理を行います
        /// </summary>
        public static async Task Run<T>(Model input, IList<T> targets) where T : IMergeTarget
        {
            await Task.Yield();
            for (var i = 0; i < input.renderers.Length; i++)
            {
                var rend = input.renderers[i];
                var root = input.transform;
                // One entry per slot of rend.bones, null where the transform is null, so indices
                // here match the bone indices stored in the mesh's weights.
                var bones = rend.bones.Select(t => t != null ? new ModelBone(root, t) : null).ToList();
                var resultBones = bones.Where(b => b != null).ToList();
                var originalSrc2Index = new Dictionary<string, int>();
                var resultSrc2Index = new Dictionary<string, int>();
                for (var ib = 0; ib < bones.Count; ib++)
                {
                    if (bones[ib] == null) continue;
                    originalSrc2Index[bones[ib].path] = ib;
                }
                for (var it = 0; it < targets.Count; it++)
                {
                    for (var ib = 0; ib < bones.Count; ib++)
                    {
                        if (bones[ib] == null) continue;
                        if (ContainsSrc(targets[it], bones[ib].path))
                        {
                            resultBones.Remove(bones[ib]);
                        }
                    }
                }
                for (var ib = 0; ib < resultBones.Count; ib++)
                {
                    resultSrc2Index[resultBones[ib].path] = ib;
                }
                var map = new int[bones.Count];
                var unused = new List<int>();
                for (var ib = 0; ib < map.Length; ib++)
                {
                    // Surviving bones get their new position; removed and null slots get -1 here,
                    // and removed ones are overwritten below.
                    map[ib] = resultBones.IndexOf(bones[ib]);
                    if (map[ib] == -1) unused.Add(ib);
                }
                for (var it = 0; it < targets.Count; it++)
                {
                    for (var ib = 0; ib < bones.Count; ib++)
                    {
                        if (bones[ib] == null) continue;
                        if (ContainsSrc(targets[it], bones[ib].path))
                        {
                            // The destination must survive the removal pass, or this lookup
                            // throws. Example: source "Hips/Spine" and destination "Hips" send
                            // Spine and all its children to Hips' new index.
                            var idx = resultSrc2Index[targets[it].DestinationPath];
                            map[ib] = idx;
                        }
                    }
                }
                var mesh = new Mesh();
                mesh.name = "GeneratedMesh";
                var sMesh = rend.sharedMesh;
                // The baked mesh holds the current pose, and MakeBindPose also reads the current
                // bone transforms, so vertices and bind poses agree.
                rend.BakeMesh(mesh);
                var bw = MakeBoneWeight(map, sMesh);
                mesh.bindposes = MakeBindPose(rend, resultBones, root);
                mesh.boneWeights = bw;
                rend.sharedMesh = mesh;
                rend.bones = resultBones.Select(b => b.transform).ToArray();
                for (var it = 0; it < targets.Count; it++)
                {
                    if (targets[it].IsDeleteBone)
                    {
                        for (var ib = 0; ib < bones.Count; ib++)
                        {
                            if (bones[ib] == null) continue;
                            if (ContainsSrc(targets[it], bones[ib].path))
                            {
                                if (bones[ib].transform)
                                {
                                    bones[ib].transform.gameObject.Destroy();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects each vertex's positive influences under their remapped indices, so two
        /// influences sent to one bone share a key, then rescales them to sum to 1. Example: 0.6
        /// and 0.2 give a sum of 0.8, a factor of 1.25, and weights 0.75 and 0.25. A vertex with no
        /// positive weight is bound fully to bone 0.
        /// </summary>
        private static BoneWeight[] MakeBoneWeight(int[] boneIndices, Mesh bMesh)
        {
            var boneWeights = bMesh.boneWeights;
            var dict = new Dictionary<int, float>();
            for (int i = 0, iLen = boneWeights.Length; i < iLen; i++)
            {
                var bw = boneWeights[i];
                dict.Clear();
                if (bw.weight0 > 0)
                    dict.OpAdd(boneIndices[bw.boneIndex0], bw.weight0);
                if (bw.weight1 > 0)
                    dict.OpAdd(boneIndices[bw.boneIndex1], bw.weight1);
                if (bw.weight2 > 0)
                    dict.OpAdd(boneIndices[bw.boneIndex2], bw.weight2);
                if (bw.weight3 > 0)
                    dict.OpAdd(boneIndices[bw.boneIndex3], bw.weight3);
                var sum = dict.Values.Sum();
                if (sum <= 0)
                {
                    dict.Clear();
                    dict.OpAdd(0, 1);
                    sum = 1;
                }
                else
                {
                    sum = 1f / sum;
                }
                bw = new BoneWeight();
                var n = 0;
                foreach (var kv in dict)
                {
                    if (kv.Value == 0f) continue;
                    // Slots fill in dictionary order, not by weight; at most four keys exist
                    // because the input has four influences.
                    switch (n++)
                    {
                        case 0:
                            bw.boneIndex0 = kv.Key;
                            bw.weight0 = kv.Value * sum;
                            break;
                        case 1:
                            bw.boneIndex1 = kv.Key;
                            bw.weight1 = kv.Value * sum;
                            break;
                        case 2:
                            bw.boneIndex2 = kv.Key;
                            bw.weight2 = kv.Value * sum;
                            break;
                        case 3:
                            bw.boneIndex3 = kv.Key;
                            bw.weight3 = kv.Value * sum;
                            break;
                    }
                }
                boneWeights[i] = bw;
            }
            return boneWeights;
        }

        /// <summary>
        /// Each bind pose maps from the root transform's space into the bone's local space; index i
        /// lines up with the bones array given to the renderer.
        /// </summary>
        private static Matrix4x4[] MakeBindPose(SkinnedMeshRenderer rend, List<ModelBone> bones, Transform animTrans)
        {
            var binds = new Matrix4x4[bones.Count];
            for (var i = 0; i < binds.Length; i++)
            {
                binds[i] = bones[i].transform.worldToLocalMatrix * animTrans.localToWorldMatrix;
            }
            return binds;
        }

        //boneを消すかどうかを判定
        private static bool IsDeleteSelf(IMergeTarget tg)
        {
            return tg.SourcePath != tg.DestinationPath;
        }
        /// <summary>
        /// Matches the source bone itself only when it merges elsewhere, and always matches its
        /// descendants. Example with source "Hips/Spine": "Hips/Spine/Chest" matches, "Hips/SpineX"
        /// does not because of the slash, and "Hips/Spine" matches unless it is also the
        /// destination.
        /// </summary>
        public static bool ContainsSrc(IMergeTarget tg, string path)
        {
            //delete bone
            if (IsDeleteSelf(tg) && path == tg.SourcePath)
            {
                return true;
            }
            //childrenも含めて消す
            if (path.StartsWith(tg.SourcePath + "/"))
            {
                return true;
            }
            return false;
        }
    }
}
