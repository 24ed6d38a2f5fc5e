/*
 * Combines several part models into one skeleton and one set of renderers under transform.
 * AddModel wraps each object in a Model using the current rendererFilter, and the first object
 * with an Animator becomes the root. Build merges all models' bones by path into a new hierarchy
 * and clones each model's renderers under transform. It rewires their bones to the new hierarchy
 * by path, copies the root's animator setup and initializes Result. Clear also resets transform,
 * so transform must be assigned after Clear and before Build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlvoVel;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MIDERIX
{
    public class ModelMaker
    {
        private const string TAG = "ModelMaker";

        public Transform transform;


        public bool HasRoot => root != null;

        private Model root;

        public List<Model> models = new List<Model>();
        private Model mResult;

        public Model Result
        {
            get => mResult;
            set
            {
                mResult = value;
            }
        }

        private Transform[] newBones;

        private Transform newRootBone;

        /// <summary>
        /// Read when a model is added, so reassigning it affects only models added later; Clear
        /// leaves it in place.
        /// </summary>
        public Func<SkinnedMeshRenderer, bool> rendererFilter;

        public void Clear()
        {
            models?.Clear();
            root = null;
            mResult = null;
            newBones = null;
            newRootBone = null;
            transform = null;
        }
        

        public void AddModel(GameObject obj)
        {
            var model = SetupModel(obj);

            if (root != null && root != model)
            {
                using var bones = root.bones.Concat(model.bones)
                    .GroupBy(bone => bone.path)
                    .Select(g=>g.First())
                    .ToPList();
            }
        }

        public async Task Build()
        {
            // Bones are deduplicated by path, keeping the first in model order. They are then
            // sorted by path so a parent such as "Hips" comes before its child "Hips/Spine";
            // CreateNewBones relies on that order to find each parent.
            using var bones = models.SelectMany(md => md.bones.Select(bone => new {md,bone}))
                .GroupBy(b=>b.bone.path)
                .Select(g => g.First().bone)
                .OrderBy(bone=>bone.path)
                .ToPList();


            var path2bone = new Dictionary<string, Transform>();
            newBones = new Transform[bones.Count];
            await CoroutineHelper.FixUnityThreadAsync();
            CreateNewBones(bones, path2bone, newBones, out newRootBone);


            mResult = new Model(transform, null);

            using var renderers = PList.Take<SkinnedMeshRenderer>();

            for (var i = 0; i < models.Count; ++i)
            {
                var model = models[i];
                
                for (var j = 0; j < model.renderers.Length; ++j)
                {
                    var rend = model.renderers[j];
                    var mesh = model.meshes[j];

                    var newRend = UnityEngine.Object.Instantiate(rend.gameObject, transform).GetComponent<SkinnedMeshRenderer>();
                    newRend.transform.ResetLocal();
                    renderers.Add(newRend);

                    var rendBones = rend.bones;
                    var newRendBones=new Transform[rendBones.Length];
                    // Slots keep their positions, and a missing or null bone leaves null there, so
                    // the mesh's bone indices still address the same entries.
                    for (var k = 0; k < rendBones.Length; ++k)
                    {
                        var rendBone = rendBones[k];
                        if (rendBone && path2bone.TryGetValue(rendBone.Path(model.transform),out var newBone))
                        {
                            newRendBones[k] = newBone;
                        }
                    }

                    newRend.bones = newRendBones;
                    if (rend.rootBone)
                    {
                        newRend.rootBone = path2bone.Get(rend.rootBone.Path(model.transform));
                    }
                }
            }

            // If no added model carries an Animator there is no root, and only an error is logged.
            var rootAnim = root?.transform.GetComponent<Animator>();
            if (rootAnim)
            {
                ApplyAnimator(rootAnim);
            }
            else
            {
                Debug.LogError($"Maybe '{root}' is not have avatar or animator");
            }      
            
            mResult.Init();
            mResult.CollectBoneData();
        }

        /// <summary>
        /// An Animator already on transform keeps its settings and only receives the avatar. A
        /// newly added one also copies the controller, root motion, update mode and culling mode.
        /// </summary>
        private void ApplyAnimator(Animator src)
        {
            var targetAnim = transform.GetComponent<Animator>();
            if (!targetAnim)
            {
                targetAnim = transform.GetComponentOrAdd<Animator>();
                targetAnim.runtimeAnimatorController = src.runtimeAnimatorController;
                targetAnim.applyRootMotion = src.applyRootMotion;
                targetAnim.updateMode = src.updateMode;
                targetAnim.cullingMode = src.cullingMode;
            }

            targetAnim.avatar = src.avatar;
        }


        private void CreateNewBones(PList<ModelBone> bones,
            Dictionary<string, Transform> path2bone,
            Transform[] newBones,
            out Transform newRootBone)
        {
            for (var i = 0; i < bones.Count; ++i)
            {
                var bone = bones[i];
                var newBone = new GameObject(bone.transform.name).transform;
                newBones[i] = newBone;
                path2bone[bone.path] = newBone;

                // A bone with no parent path, or whose parent was not created before it, is placed
                // directly under transform.
                if (bone.parentPath == null || !path2bone.TryGetValue(bone.parentPath, out var parent))
                {
                    parent = transform;
                }
                newBone.SetParent(parent);

                bone.transform.CopyTo(newBone, false);
            }

            // This is the first bone in path order; with no bones at all the array is empty and
            // this index throws.
            newRootBone = newBones[0];
        }

        private Model SetupModel(GameObject obj)
        {
            var model = new Model(obj.transform, rendererFilter);
            model.Init();
            models.Add(model);

            // A later object with an Animator does not replace an existing root.
            if (obj.GetComponent<Animator>() != null && root == null) root = model;

            return model;
        }
    }
}
