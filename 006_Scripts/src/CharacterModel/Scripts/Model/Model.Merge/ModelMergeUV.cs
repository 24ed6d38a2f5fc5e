/*
 * Merges the main textures of a model's renderers into one atlas per shader and rewrites mesh UVs
 * to point into it. Run groups renderers with a readable main texture by shader, then by texture.
 * Each shader group goes to MergeTexture, which packs one texture per inner group into an atlas,
 * builds one material holding it, and remaps every UV channel of the matching mesh in
 * model.meshes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AlvoVel;
using UnityEngine;

namespace MIDERIX
{
    public static class ModelMergeUV
    {
        private const string TAG = "ModelMergeUV";

        /// <summary>
        /// Counter shared by every call, used to give generated materials distinct names; the
        /// prefix increment makes the first name end in 1.
        /// </summary>
        private static int generateMaterialId = 0;

        public static async Task Run(Model model)
        {
            await Task.Yield();

            using var materials = model.renderers.Select(rend => rend.material).ToPList();
            // The outer list has one entry per shader, and each inner list holds the renderers
            // that share one main texture. Materials without a readable main texture are left out,
            // since PackTextures must read their pixels.
            using var groups = model.renderers
                .Select(rend => (rend, mat: rend.material))
                //Readに設定されているTextureのMaterialのみ統合
                .Where((b) => b.mat.mainTexture != null && b.mat.mainTexture.isReadable)
                .GroupBy(
                    (b) => b.mat.shader,
                    (b) => (b.rend, b.mat)
                )
                .Select(sGroup => sGroup
                    .GroupBy(
                        (mat2) => mat2.mat.mainTexture,
                        (mat2) => mat2.rend
                    )
                    .Select(tGroup => tGroup.ToPList())
                    .ToPList()
                )
                .ToPList();

            for (int i = 0, iLen = groups.Count; i < iLen; i++)
            {
                var mergeTargets = groups[i];
                MergeTexture(model, mergeTargets);
            }
        }

        /// <summary>
        /// mergeTargetsにあるテクスチャを一つにまとめ mergeTargetsのRendererに代入する
        /// </summary>
        /// <param name="mergeTargets"></param>
        private static void MergeTexture(Model model, PList<PList<SkinnedMeshRenderer>> mergeTargets)
        {
            // One texture per inner group, taken from its first renderer. The cast throws if a
            // main texture is not a Texture2D.
            var textures = mergeTargets.Select(texList => (texList, tex: texList.First().material.mainTexture)).Select(b => (Texture2D)b.tex).ToArray();
            // Sum of pixel areas: two 1024x1024 textures give 2,097,152, which is under 4,194,304,
            // so the atlas is 2048 square; four of them reach 4096.
            var total = textures.Sum(v => v.width * v.height);
            //どのぐらいの大きさのテクスチャが必要かチェック totalが(1024 * 1024 * 4)未満ならば2048 * 2048に、それ以外は4096 * 4096に
            int texLen = 1024;
            if (total < 1024 * 1024 * 4) texLen = 2048;
            else texLen = 4096;

            var newTex = new Texture2D(texLen, texLen, TextureFormat.RGB24, true);
            // The rects come back in the same order as textures, in 0–1 atlas coordinates with 2
            // pixels of padding; PackTextures scales textures down if they do not fit texLen.
            var rects = newTex.PackTextures(textures, 2, texLen);

            // Copies the first renderer's material, so its settings apply to the whole shader
            // group.
            Material material = new Material(mergeTargets[0][0].material);
            material.mainTexture = newTex;
            material.name = "GeneratedMaterial-" + ++generateMaterialId;

            for (int i = 0, iLen = textures.Length; i < iLen; i++)
            {
                var rect = rects[i];
                var mergeTarget = mergeTargets[i];
                for (int j = 0, jLen = mergeTarget.Count; j < jLen; j++)
                {
                    var mergeRend = mergeTarget[j];
                    // The mesh is found by the renderer's index, so model.meshes must stay
                    // parallel to model.renderers.
                    int idx = model.renderers.IndexOf(mergeRend);
                    var mesh = model.meshes[idx];
                    for (int uvChannelIdx = 0, uvChannelIdxLen = mesh.uv.Length; uvChannelIdx < uvChannelIdxLen; uvChannelIdx++)
                    {
                        for (int uvIdx = 0, uvIdxLen = mesh.uv[uvChannelIdx].Length; uvIdx < uvIdxLen; uvIdx++)
                        {
                            var uv = mesh.uv[uvChannelIdx][uvIdx];
                            // Maps the UV into the packed rect: rect (0.5, 0, 0.5, 0.25) turns uv
                            // (0.2, 0.8) into (0.6, 0.2).
                            uv.x = rect.x + uv.x * rect.width;
                            uv.y = rect.y + uv.y * rect.height;
                            mesh.uv[uvChannelIdx][uvIdx] = uv;
                        }
                    }

                    mergeRend.sharedMaterial = mergeRend.material = material;
                }
            }
        }
    }
}
