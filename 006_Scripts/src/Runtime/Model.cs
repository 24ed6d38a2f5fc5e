/*
 * Wraps a model transform: Init collects its SkinnedMeshRenderers, optionally filtered, builds one
 * ModelMesh per renderer and a ModelBone per transform under a detected bone root, corrects each
 * mesh's bind pose and reads the Animator's avatar. meshes[i] pairs with renderers[i]. Init must
 * run before the other methods, which read the arrays and bone list it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlvoVel;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MIDERIX
{
    public class Model
    {
        public Transform                transform;
        public SkinnedMeshRenderer[]    renderers;
        public ModelMesh[]              meshes;
        public Avatar                   avatar;

        public ModelBone                   rootBone;
        public List<ModelBone>             bones;

        private Func<SkinnedMeshRenderer, bool> rendererFilter;
    
        public Model(Transform transform, Func<SkinnedMeshRenderer, bool> rendererFilter = null)
        {
            this.transform      = transform;
            this.rendererFilter = rendererFilter;
        }

        public void Init()
        {
            using (var renderers = transform.GetComponentsInChildrenList<SkinnedMeshRenderer>(true))
            {
                if (rendererFilter != null)
                {
                    // Removing at i-- steps back so the element shifted into slot i is still
                    // tested.
                    for (var i = 0; i < renderers.Count; i++)
                        if (!rendererFilter(renderers[i]))
                            renderers.RemoveAt(i--);
                }

                // Copied out before the using block disposes the list.
                this.renderers = renderers.ToArray();
            }
        
        
            // Built from the filtered field array, so meshes[i] matches renderers[i].
            meshes = renderers.Select(v => new ModelMesh(this, v.sharedMesh)).ToArray();

            // Every parent of every non-null bone, up to the model transform, is grouped by
            // transform; since OrderBy is stable, the shallowest parent wins and a depth tie goes
            // to the one shared by the most bone entries.
            var boneRootTransform = renderers.SelectMany(r => r.bones, (renderer, bone) => new { renderer, bone })
                                             .Where(b => b.bone)
                                             .SelectMany(b => b.bone.GetParents(transform), (b , parent) => new { b = b , parent = parent })
                                             .GroupBy( g => g.parent, g => g.parent)
                                             .OrderByDescending(g => g.Count())
                                             .OrderBy(g => g.First().GetDepth(transform))
                                             .Select(g => g.FirstOrDefault())
                                             .FirstOrDefault();
            bones = new List<ModelBone>();
            foreach (var bone in boneRootTransform.GetComponentsInChildren<Transform>(true))
            {
                var boneData = new ModelBone(this, bone);
                bones.Add(boneData);
                if (boneRootTransform == bone)
                    rootBone = boneData;
            }
            // Fallback root ModelBone, not added to bones.
            if(rootBone == null)
                rootBone = new ModelBone(this, boneRootTransform);
            
            // Needs the bones built first; it only edits the copied arrays, which reach the Mesh
            // in ApplyMesh.
            for (var i = 0; i < meshes.Length; i++)
                meshes[i].ResolveBindingPoseError(renderers[i]);
            
            var animator = transform.GetComponent<Animator>();
            // Falls back to a parent's Animator; with none, avatar stays unset.
            if (!animator) animator = transform.GetComponentInParent<Animator>();
            if (animator)
            {
                avatar = animator.avatar;
            }
        }

        public void ApplyMesh()
        {
            for (var i = 0; i < renderers.Length; i++)
            {
                meshes[i].ApplyMesh();
                renderers[i].sharedMesh = meshes[i].mesh;
            }
        }

        public void RemoveUnusedBones()
        {
            // GroupBy plus First gives the distinct transforms any renderer references.
            var usedTransform = renderers.SelectMany(r => r.bones, (renderer, rendBone) => new { renderer, rendBone }).GroupBy(b => b.rendBone, b => b.rendBone).Select(g => g.First()).ToPList();
            // Iterates backwards so RemoveAt skips nothing; the rootBone field is kept even if its
            // entry is removed from bones.
            for (var i = bones.Count - 1; i >= 0; i--)
            {
                if (!usedTransform.Contains(bones[i].transform))
                    bones.RemoveAt(i);
            }
        }
        
        public PList<ModelBone> GetUsedBones()
        {
            var usedTransform = renderers.SelectMany(r => r.bones, (renderer, rendBone) => new { renderer, rendBone }).GroupBy(b => b.rendBone, b => b.rendBone).Select(g => g.First()).ToPList();
            var usedBones = PList.Take<ModelBone>();
            // The root is always included; AddIfHaveNot stops it being added twice when it is also
            // a used bone.
            usedBones.Add(rootBone);
            for (var i = bones.Count - 1; i >= 0; i--)
            {
                if (usedTransform.Contains(bones[i].transform))
                    usedBones.AddIfHaveNot(bones[i]);
            }
            return usedBones;
        }

        public void CollectBoneData()
        {
            for (int i = 0, length = bones.Count; i < length; i++)
            {
                var bone = bones[i];
                // Snapshots the current world-to-local matrix; rootBone is saved separately as it
                // may be missing from bones.
                bone?.SaveData();
            }
            rootBone?.SaveData();
        }
    }
}
