/*
 * Builds avatar characters from parts and checks how CharacterModel assembles, culls, weights and
 * optimises them. Part stands for a loadable part whose prefab is built by Prefab. Prefab creates
 * each skinned renderer's bones through Bone, so that parts with the same bone paths can share one
 * skeleton. Tests fill a PartsContainer or a model's Parts, run CreateParts or the weight methods
 * through Run, and then inspect the renderers, bones, mesh data and atlas. MergeVertex calls
 * ModelMergeVertex directly on a hand-built mesh.
 */
using System.Linq;
using System.Threading.Tasks;
using AlvoVel;
using MIDERIX;
using UnityEngine;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>006_Scripts: one character from avatar parts on a shared skeleton, body weights, and the optimised mesh.</summary>
    [Collection("Engine")]
    public class Model006Tests : SceneTest
    {
        /// <summary>A part as the program hands one in (AvatarPartsInstance): its prefab loads over a frame.</summary>
        class Part : IPartsEntity
        {
            /// <summary>
            /// Only the flags and ids that container rules read are settable here. ClassId defaults
            /// to "A", so every part belongs to one class unless a test sets another.
            /// </summary>
            public bool CanRoot { get; set; }
            public string ClassId { get; set; } = "A";
            public bool IsSkin { get; set; }
            public ECategoryType Category { get; set; }
            public EPartsFlag PartsFlags { get; set; }
            public EBodyFlag BodyFlags { get; set; }
            public int HairId { get; set; }
            public GameObject Model { get; set; }

            public async Task<GameObject> Load(RequestCompletion comp)
            {
                // Load marks the request as started, yields once so that it does not finish
                // synchronously, then reports success and returns the prebuilt prefab.
                comp.Start();
                await Task.Yield();
                comp.Success();
                return Model;
            }
        }

        /// <summary>Runs frames until the task ends, failing the test after 3 s (about 3000 frames), then one more.</summary>
        static void Run(Task task)
        {
            Frames.Wait(task, 3);
            EngineHost.Frame();
        }

        static Material Mat(Shader shader, Color color)
        {
            var tex = new Texture2D(4, 4);
            // i % 4 and i / 4 walk all 16 pixels of the 4×4 texture, so every pixel has the one
            // colour.
            for (int i = 0; i < 16; i++) tex.SetPixel(i % 4, i / 4, color);
            return new Material(shader) { mainTexture = tex };
        }

        /// <summary>A part prefab: its own copy of the bones by path, and a skinned renderer per entry, each vertex at bone + offset.</summary>
        GameObject Prefab(string name, bool animator, params (string name, Material mat, (string bone, Vector3 offset)[] verts)[] renderers)
        {
            var root = Make(name);
            // Only parts built with animator set to true carry an Animator, and each gets a new
            // Avatar instance that later tests compare by reference.
            if (animator) root.AddComponent<Animator>().avatar = new Avatar();
            foreach (var (rendName, mat, verts) in renderers)
            {
                // Each renderer gets only the distinct bones that its vertices use, in first-use
                // order; Bone creates any that are missing.
                var bones = verts.Select(v => v.bone).Distinct().Select(path => Bone(root.transform, path)).ToArray();
                var mesh = new Mesh
                {
                    vertices = verts.Select(v => root.transform.InverseTransformPoint(Bone(root.transform, v.bone).position + v.offset)).ToArray(),
                    normals = verts.Select(_ => Vector3.back).ToArray(),
                    uv = verts.Select(v => new Vector2(v.offset.x + 0.5f, v.offset.y * 2f)).ToArray(),
                    triangles = Enumerable.Range(0, verts.Length).ToArray(),
                    boneWeights = verts.Select(v => new BoneWeight { boneIndex0 = bones.IndexOf(Bone(root.transform, v.bone)), weight0 = 1f }).ToArray(),
                    bindposes = bones.Select(b => b.worldToLocalMatrix * root.transform.localToWorldMatrix).ToArray(),
                };
                var go = new GameObject(rendName);
                go.transform.SetParent(root.transform, false);
                var rend = go.AddComponent<SkinnedMeshRenderer>();
                rend.sharedMesh = mesh;
                rend.bones = bones;
                // The first bone used becomes the root bone.
                rend.rootBone = bones[0];
                rend.sharedMaterial = mat;
            }
            return root;
        }

        static Transform Bone(Transform root, string path)
        {
            var t = root;
            foreach (var n in ("Armature/" + path).Split('/'))
            {
                var next = t.Find(n);
                if (next == null)
                {
                    next = new GameObject(n).transform;
                    next.SetParent(t, false);
                    next.localPosition = t == root ? Vector3.zero : n == "Arm" ? Vector3.right : n == "Cape" ? Vector3.back : Vector3.up;
                }
                t = next;
            }
            return t;
        }

        /// <summary>
        /// Six vertices form two triangles over four distinct positions, (±0.5, 0) and (±0.5, 0.5),
        /// so welding leaves 4 vertices per quad.
        /// </summary>
        static (string, Vector3)[] Quad(string bone) => new[] { (-.5f, 0f), (.5f, 0f), (-.5f, .5f), (.5f, 0f), (.5f, .5f), (-.5f, .5f) }
            .Select(p => (bone, new Vector3(p.Item1, p.Item2, 0f))).ToArray();

        CharacterModel NewModel(bool optimize)
        {
            // The avatar sits at x = 5, away from the origin, so that positions measured against
            // the model's own transforms are not confused with world ones.
            var go = Make("Avatar", at: new Vector3(5f, 0f, 0f));
            var model = go.AddComponent<CharacterModel>();
            // All four merge options are switched on or off together.
            model.useMergeUv = model.useMergeMesh = model.useMergeVertex = model.useMergeBone = optimize;
            return model;
        }

        /// <summary>
        /// Worked example: for the Spine bone under model t this gives "Armature/Hips/Spine". A
        /// direct child of root gives just its name, and root itself gives "".
        /// </summary>
        static string PathOf(Transform t, Transform root) => t == root ? "" : (t.parent == root ? "" : PathOf(t.parent, root) + "/") + t.name;

        [Fact]
        public void CreateParts_AssemblesCulledPartsOnOneSkeletonWithTheChosenHair()
        {
            var shader = new Shader();
            var mat = Mat(shader, Color.white);
            // The arms part covers ArmSet, and so does the top, so the arms are culled. The hair
            // carries four renderers, but only those for HairId 2 should stay.
            var body = new Part { CanRoot = true, IsSkin = true, BodyFlags = EBodyFlag.Pelvis | EBodyFlag.HeadSet, Model = Prefab("body", true, ("Body", mat, Quad("Hips"))) };
            var arms = new Part { IsSkin = true, BodyFlags = EBodyFlag.ArmSet, Model = Prefab("arms", false, ("Arms", mat, Quad("Hips/Spine/Arm"))) };
            var top = new Part { BodyFlags = EBodyFlag.Chest | EBodyFlag.ArmSet, PartsFlags = EPartsFlag.TopOuter,
                Model = Prefab("top", false, ("Top", mat, new[] { ("Hips/Spine", Vector3.zero), ("Hips/Spine/Arm", Vector3.zero), ("Hips/Spine/Cape", Vector3.zero) })) };
            var hair = new Part { HairId = 2, PartsFlags = EPartsFlag.Cap, Model = Prefab("hair", false,
                ("Hair_1", mat, Quad("Hips/Spine/Head")), ("Hair_2", mat, Quad("Hips/Spine/Head")), ("Hair_2_back", mat, Quad("Hips/Spine/Head")), ("Hair_20", mat, Quad("Hips/Spine/Head"))) };
            var model = NewModel(false);
            foreach (var p in new[] { body, arms, top, hair }) Assert.True(model.Parts.Add(p));

            Run(model.CreateParts());

            var t = model.transform;
            var rends = model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            // Hair_1 and Hair_20 are dropped, while Hair_2 and Hair_2_back remain, so the id must
            // match exactly and not only as a prefix.
            Assert.Equal(new[] { "Body(Clone)", "Top(Clone)", "Hair_2(Clone)", "Hair_2_back(Clone)" }, rends.Select(r => r.name));
            Assert.Equal(new Vector3(0f, 1f, -1f), t.Find("Armature/Hips/Spine/Cape").position - t.Find("Armature/Hips").position);
            // The six transforms, including Armature itself, show that the part skeletons merged
            // into one with no duplicate bones. Ordinal ordering makes the comparison independent
            // of child order.
            Assert.Equal(new[] { "Armature", "Armature/Hips", "Armature/Hips/Spine", "Armature/Hips/Spine/Arm", "Armature/Hips/Spine/Cape", "Armature/Hips/Spine/Head" },
                t.Find("Armature").GetComponentsInChildren<Transform>(true).Select(b => PathOf(b, t)).OrderBy(p => p, System.StringComparer.Ordinal));
            foreach (var r in rends)
                Assert.All(r.bones, b => Assert.True(b.IsChildOf(t)));
            // The top renderer keeps its own bone order, Spine, Arm, Cape, now pointing at the
            // model's bones.
            Assert.Equal(new[] { "Armature/Hips/Spine", "Armature/Hips/Spine/Arm", "Armature/Hips/Spine/Cape" }, rends[1].bones.Select(b => PathOf(b, t)));
            // The model's Animator uses the very Avatar instance from the body prefab.
            Assert.Same(body.Model.GetComponent<Animator>().avatar, model.GetComponent<Animator>().avatar);
        }

        [Fact]
        public void CreateParts_WhenNoPartHasAnAnimator_StillBuildsTheCharacter()
        {
            var body = new Part { CanRoot = true, IsSkin = true, BodyFlags = EBodyFlag.Pelvis, Model = Prefab("body", false, ("Body", null, Quad("Hips"))) };
            var top = new Part { BodyFlags = EBodyFlag.Chest, Model = Prefab("top", false, ("Top", null, Quad("Hips/Spine"))) };
            var model = NewModel(false);
            model.Parts.Add(body);
            model.Parts.Add(top);

            Run(model.CreateParts());

            Assert.Equal(2, model.GetComponentsInChildren<SkinnedMeshRenderer>(true).Length);
            Assert.NotNull(model.transform.Find("Armature/Hips/Spine"));
            // No part has an Animator, so none is added to the model.
            Assert.Null(model.GetComponent<Animator>());
        }

        [Fact]
        public void PartsContainer_RootClassSkinAndPartsRulesAndCulling()
        {
            var parts = new PartsContainer();
            var body = new Part { CanRoot = true, IsSkin = true, BodyFlags = EBodyFlag.BodySet };
            var arms = new Part { IsSkin = true, BodyFlags = EBodyFlag.ArmSet };
            var arms2 = new Part { IsSkin = true, BodyFlags = EBodyFlag.Hand };
            var top = new Part { BodyFlags = EBodyFlag.Hand, PartsFlags = EPartsFlag.TopOuter };
            var top2 = new Part { PartsFlags = EPartsFlag.TopOuter };

            // A non-root part cannot be added until a root exists.
            Assert.False(parts.Add(arms));
            Assert.True(parts.Add(body));
            Assert.True(parts.Add(arms));
            // arms2 clashes with arms, so it is refused. Adding it with force set to true replaces
            // arms.
            Assert.False(parts.Add(arms2));
            Assert.True(parts.Add(arms2, true));
            Assert.Equal(new IPartsEntity[] { body, arms2 }, parts);
            Assert.True(parts.Add(top));
            // The top covers Hand, so the culled view hides the skin part arms2. After top2
            // replaces the top by force, top2 has no body flags and arms2 shows again.
            Assert.Equal(new IPartsEntity[] { body, top }, parts.GetCulledParts());
            Assert.False(parts.Add(top2));
            Assert.True(parts.Add(top2, true));
            Assert.Equal(new IPartsEntity[] { body, arms2, top2 }, parts.GetCulledParts());
            // ContainsType matches by type, not by instance: it is true for arms even though arms
            // itself was replaced.
            Assert.True(parts.ContainsType(arms));
            Assert.False(parts.ContainsType(new Part { BodyFlags = EBodyFlag.LegSet }));
            IPartsEntity removed = null;
            parts.onRemoveParts += p => removed = p;
            Assert.True(parts.Remove(top2));
            Assert.Same(top2, removed);

            var other = new Part { CanRoot = true, IsSkin = true, ClassId = "B", BodyFlags = EBodyFlag.BodySet };
            // A root of class "B" is refused without force. A forced non-root "B" part is still
            // refused, because no root of that class exists. A forced "B" root replaces the whole
            // container.
            Assert.False(parts.Add(other));
            Assert.False(parts.Add(new Part { ClassId = "B", BodyFlags = EBodyFlag.Hand }, true));
            Assert.True(parts.Add(other, true));
            Assert.Same(other, parts.RootParts);
            Assert.Equal(new IPartsEntity[] { other }, parts);
        }

        [Fact]
        public void Weights_MoveRotateAndScaleBonesFromModelAndPresetValues()
        {
            var model = NewModel(false);
            var hips = Bone(model.transform, "Hips");
            var spine = Bone(model.transform, "Hips/Spine");
            // Position: lerp from up to 2·up at 0.5 gives (0,1.5,0). Rotation: Value 3 with max
            // (0,90,0) ends at 90°, not 270°. Scale: lerp from 1 to 2 at 0.25 gives 1.25. The
            // "Tail" path has no bone, and the run still completes.
            model.Weights = new[]
            {
                new CharacterModel.Weight { TargetBonePath = "Armature/Hips", Type = EWeightParameterType.Position, TypeValueMin = Vector3.up, TypeValueMax = 2f * Vector3.up, Value = 0.5f },
                new CharacterModel.Weight { TargetBonePath = "Armature/Hips/Spine", Type = EWeightParameterType.Rotation, TypeValueMax = new Vector3(0f, 90f, 0f), Value = 3f },
                new CharacterModel.Weight { TargetBonePath = "Armature/Hips/Spine", Type = EWeightParameterType.Scale, TypeValueMin = Vector3.one, TypeValueMax = 2f * Vector3.one, Value = 0.25f },
                new CharacterModel.Weight { TargetBonePath = "Armature/Tail", Type = EWeightParameterType.Position, Value = 1f },
            };

            // PrepareWeighter must run before UpdateWeights.
            Run(model.PrepareWeighter(model.Weights));
            Run(model.UpdateWeights());
            Assert.Equal(new Vector3(0f, 1.5f, 0f), hips.localPosition);
            Assert.Equal(Quaternion.Euler(0f, 90f, 0f), spine.localRotation);
            Assert.Equal(1.25f * Vector3.one, spine.localScale);

            // The preset's default values map in order onto the four weights above. Hips at 1
            // gives 2·up, the rotation at 0 gives identity, scale at 1 gives 2 and Tail at 0.
            var preset = new AvatarPreset { Weights = new[] { 1f, 0f, 1f, 0f }.Select(v => new AvatarPreset.WeightData { DefaultValue = v }).ToArray() };
            // The list from ToPList is disposed once the weights have been applied.
            using (var weights = preset.CreateWeights(model).ToPList())
            {
                Run(model.PrepareWeighter(weights));
                Run(model.UpdateWeights());
            }
            Assert.Equal(2f * Vector3.up, hips.localPosition);
            Assert.Equal(Quaternion.identity, spine.localRotation);
            Assert.Equal(2f * Vector3.one, spine.localScale);
            Assert.IsType<CharacterWeight>(new CharacterWeight().Clone());
        }

        [Fact]
        public void CreateParts_OptimisesIntoOneAtlasedWeldedMeshWithMergedBonesThatSkinsTheSame()
        {
            var shader = new Shader();
            var body = new Part { CanRoot = true, IsSkin = true, BodyFlags = EBodyFlag.Pelvis, Model = Prefab("body", true, ("Body", Mat(shader, Color.red), Quad("Hips"))) };
            var top = new Part { BodyFlags = EBodyFlag.Chest, Model = Prefab("top", false, ("Top", Mat(shader, Color.blue),
                new[] { ("Hips/Spine", Vector3.zero), ("Hips/Spine/Arm", Vector3.zero), ("Hips/Spine/Cape", Vector3.zero) })) };
            // Expected positions are the distinct source vertices: 4 from the body quad and 3 from
            // the top's three bones, 7 in all.
            var expected = new[] { body, top }.SelectMany(p => p.Model.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.vertices).Distinct().ToList();
            var model = NewModel(true);
            // Cape is merged into Spine, so after creation Cape is gone from the skeleton and from
            // the renderer's bones.
            model.MergeBones = new[] { new CharacterModel.MergeBone { Src = "Armature/Hips/Spine/Cape", Dst = "Armature/Hips/Spine" } };
            model.Parts.Add(body);
            model.Parts.Add(top);

            Run(model.CreateParts());

            var rend = Assert.Single(model.GetComponentsInChildren<SkinnedMeshRenderer>(true));
            var mesh = rend.sharedMesh;
            // Welding leaves 4 body vertices, indices 0 to 3, and 3 top vertices, indices 4 to 6.
            Assert.Equal(4 + 3, mesh.vertices.Length);
            Assert.StartsWith("GeneratedMaterial-", rend.sharedMaterial.name);
            var atlas = (Texture2D)rend.sharedMaterial.mainTexture;
            var uv = mesh.uv;
            // uv[0] belongs to the body and samples red in the atlas; uv[6] belongs to the top and
            // samples blue.
            Assert.Equal(Color.red, atlas.GetPixel((int)(uv[0].x * atlas.width), (int)(uv[0].y * atlas.height)));
            Assert.Equal(Color.blue, atlas.GetPixel((int)(uv[6].x * atlas.width), (int)(uv[6].y * atlas.height)));
            Assert.Null(model.transform.Find("Armature/Hips/Spine/Cape"));
            Assert.DoesNotContain(rend.bones, b => b.name == "Cape");

            var baked = new Mesh();
            rend.BakeMesh(baked);
            Assert.Equal(expected.Count, baked.vertices.Length);
            Assert.All(expected, v => Assert.Contains(baked.vertices, b => b == v));

            // Moving Spine forward by one unit leaves the 4 body vertices, bound to Hips, in
            // place. It moves all 3 top vertices, including the former Cape vertex, which is now
            // bound to Spine.
            model.transform.Find("Armature/Hips/Spine").localPosition += Vector3.forward;
            var moved = new Mesh();
            rend.BakeMesh(moved);
            var delta = moved.vertices.Zip(baked.vertices, (a, b) => a - b).ToArray();
            Assert.All(delta.Take(4), d => Assert.Equal(Vector3.zero, d));
            Assert.All(delta.Skip(4), d => Assert.Equal(Vector3.forward, d));
        }

        [Fact]
        public void CreateParts_OptimisesPartsOfOneMaterial_WhereOnlySomeMeshesHaveVertexColours()
        {
            var mat = Mat(new Shader(), Color.white);
            var body = new Part { CanRoot = true, IsSkin = true, BodyFlags = EBodyFlag.Pelvis, Model = Prefab("body", true, ("Body", mat, Quad("Hips"))) };
            var top = new Part { BodyFlags = EBodyFlag.Chest, Model = Prefab("top", false, ("Top", mat, Quad("Hips/Spine"))) };
            var topMesh = top.Model.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh;
            // Only the top mesh has vertex colours; the body mesh has none.
            topMesh.colors = topMesh.vertices.Select(_ => Color.red).ToArray();
            var model = NewModel(true);
            model.Parts.Add(body);
            model.Parts.Add(top);

            Run(model.CreateParts());

            var mesh = Assert.Single(model.GetComponentsInChildren<SkinnedMeshRenderer>(true)).sharedMesh;
            Assert.Equal(4 + 4, mesh.vertices.Length);
            // After merging, the body's vertices read as white and the top's keep red.
            Assert.Equal(new[] { Color.white, Color.red }, mesh.colors.Distinct());
        }

        [Fact]
        public void CreateParts_OptimisesTheTexturedParts_WhenAPartsMaterialHasNoTexture()
        {
            var shader = new Shader();
            var body = new Part { CanRoot = true, IsSkin = true, BodyFlags = EBodyFlag.Pelvis, Model = Prefab("body", true, ("Body", Mat(shader, Color.red), Quad("Hips"))) };
            // The top's material has no texture. The assertion needs only some renderer to get a
            // generated material, so the textured body is still optimised.
            var top = new Part { BodyFlags = EBodyFlag.Chest, Model = Prefab("top", false, ("Top", new Material(shader), Quad("Hips/Spine"))) };
            var model = NewModel(true);
            model.Parts.Add(body);
            model.Parts.Add(top);

            Run(model.CreateParts());

            Assert.Contains(model.GetComponentsInChildren<SkinnedMeshRenderer>(true), r => r.sharedMaterial.name.StartsWith("GeneratedMaterial-"));
        }

        [Fact]
        public void MergeVertex_WeldsOnlyCloseVerticesWithNearNormalsAndEqualUvs()
        {
            // Vertices 0 to 3 share the origin. Vertex 1's normal is tilted 3° from vertex 0's,
            // vertex 2's is 90° away, and vertex 3 differs only in uv. Vertices 4 and 5 lie one
            // unit to either side. Each vertex has its own bone index so that the survivors can be
            // traced.
            var tilted = Quaternion.Euler(3f, 0f, 0f) * Vector3.up;
            var mesh = new Mesh
            {
                vertices = new[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.right, Vector3.left },
                normals = new[] { Vector3.up, tilted, Vector3.right, Vector3.up, Vector3.up, Vector3.up },
                uv = new[] { Vector2.zero, Vector2.zero, Vector2.zero, new Vector2(0.5f, 0f), Vector2.zero, Vector2.zero },
                triangles = new[] { 0, 1, 2, 3, 4, 5 },
                boneWeights = Enumerable.Range(0, 6).Select(i => new BoneWeight { boneIndex0 = i, weight0 = 1f }).ToArray(),
            };
            var model = new Model(null) { meshes = new[] { new ModelMesh(null, mesh) } };

            Run(ModelMergeVertex.Run(model, 0.001f, 0.0001f, 15f));

            var merged = model.meshes[0];
            // Only vertices 0 and 1 weld. Indices shift down, so 2 to 5 become 1 to 4. The welded
            // vertex keeps vertex 0's bone weight, and its normal is the plain average (up +
            // tilted) / 2, which is not renormalised.
            Assert.Equal(new[] { 0, 0, 1, 2, 3, 4 }, merged.triangles);
            Assert.Equal(new[] { 0, 2, 3, 4, 5 }, merged.boneWeights.Select(w => w.boneIndex0));
            Assert.Equal((Vector3.up + tilted) / 2f, merged.normals[0]);
            Assert.Equal(new[] { Vector3.right, Vector3.up, Vector3.up, Vector3.up }, merged.normals.Skip(1));
        }
    }
}
