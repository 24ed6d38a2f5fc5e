/*
 * Collapses selected bones of one skinned mesh into other bones of the same skeleton. Process
 * matches each renderer bone by its path under root against the merge targets. Matched bones leave
 * the bone list, and their vertex influences move to the target's destination bone. The current
 * pose is baked into a new mesh, which gets rebuilt weights and bind poses and replaces the shared
 * mesh. Last, bones whose target asks for deletion have their GameObjects destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIDERIX;
using UnityEngine;
using UnityEngine.Rendering;

namespace CustomizeModeling
{
	public class RendererMergeBone
	{
		//---------------------------------------------------------------------
		// Constants
		//---------------------------------------------------------------------

		const string TAG = "RendererMergeBone";

		//---------------------------------------------------------------------
		// public
		//---------------------------------------------------------------------

		public List<ModelMergeBone.IMergeTarget> targets = new List<ModelMergeBone.IMergeTarget>();

		public Transform root;
		public SkinnedMeshRenderer renderer;

		//---------------------------------------------------------------------
		// Functions
		//---------------------------------------------------------------------

		public void Process()
		{
			var originals = renderer.bones.Select(t=>new ModelBone(root, t)).ToList();
			var resultBones = originals.ToList();
			
			var originalSrc2Index = new Dictionary<string,int>();
			var resultSrc2Index = new Dictionary<string,int>();
			
			for (var i=0;i<originals.Count;++i){
				originalSrc2Index[originals[i].path]=i;
			}

			for( var i=0;i<targets.Count;++i){
				for (var j=0;j<originals.Count;++j){
					var origAt=originals[j];
					if(ContainsSrc(targets[i],origAt.path)){
						resultBones.Remove(origAt);
						continue;
					}
				}
			}

			for (var i=0;i<resultBones.Count;++i){
				resultSrc2Index[resultBones[i].path]=i;
			}

			var resultIndices = new int[originals.Count];

			var deleteIndex = new List<int>();
			
			// resultIndices maps each old bone index to its new one. With five bones where old
			// bone 2 is removed, old bones 3 and 4 become 2 and 3, and old bone 2 reads -1 until
			// the next loop fills it.
			for (var i=0;i<resultIndices.Length;++i){
				resultIndices[i] = resultBones.IndexOf(originals[i]);
				if(resultIndices[i]==-1)deleteIndex.Add(i);
			}

			// Each removed bone is pointed at its target's destination, which must be a kept bone,
			// since the resultSrc2Index lookup throws for a missing path. If several targets match
			// one bone, the last one wins.
			for (var i=0;i<targets.Count;++i){
				for (var j=0;j<originals.Count;++j){
					var origAt=originals[j];
					if(ContainsSrc(targets[i],origAt.path)){
						var dst=resultSrc2Index[targets[i].DestinationPath];
						resultIndices[j] = dst;  
					}
				}
			}

			var originalMesh = renderer.sharedMesh;

			var mesh = new Mesh();
			mesh.name = "GeneratedMesh";
			renderer.BakeMesh(mesh);

			var weights = MakeBoneWeight(resultIndices, originalMesh);

			// MakeBindPose reads renderer.bones and renderer.sharedMesh, so it has to run before
			// the next lines replace both.
			mesh.bindposes = MakeBindPose(renderer, resultBones, root);
			mesh.boneWeights = weights;
			
			renderer.sharedMesh = mesh;
			renderer.bones = resultBones.Select(b=>b.transform).ToArray();


			for (var i=0;i<targets.Count;++i){
				if(targets[i].IsDeleteBone){
					for (var j=0;j<originals.Count;++j){
						if(ContainsSrc(targets[i],originals[j].path)){
							if(!originals[j].transform)continue;
							originals[j].transform.gameObject.Destroy();
						}
					}
				}
			}

		}

		/// <summary>
		/// Rewrites every vertex weight through boneIndices, which maps old bone indices to new
		/// ones. Influences whose bones map to the same new index land on one key, and the result
		/// is rescaled to sum to one: values 0.6 and 0.2 give a sum of 0.8, a factor of 1.25, and
		/// weights 0.75 and 0.25. A vertex with no positive influence gets full weight on new bone
		/// 0.
		/// </summary>
		static BoneWeight[] MakeBoneWeight(int[] boneIndices, Mesh bMesh)
		{
			var weights = bMesh.boneWeights;
			var indexToWeight = new Dictionary<int, float>();
			
			for (int i = 0, t = weights.Length; i < t; ++i)
			{
				var weight = weights[i];
				indexToWeight.Clear();

				if (weight.weight0 > 0)
					indexToWeight.OpAdd(boneIndices[weight.boneIndex0], weight.weight0);
				
				if (weight.weight1 > 0)
					indexToWeight.OpAdd(boneIndices[weight.boneIndex1], weight.weight1);
				
				if (weight.weight2 > 0)
					indexToWeight.OpAdd(boneIndices[weight.boneIndex2], weight.weight2);
				
				if (weight.weight3 > 0)
					indexToWeight.OpAdd(boneIndices[weight.boneIndex3], weight.weight3);
				
				
				var weightSum = indexToWeight.Values.Sum();
				
				if (weightSum <= 0)
				{
					// An error occur, Temporarily bound to the root bone
					
					indexToWeight.Clear();
					indexToWeight.OpAdd(0, 1);
					weightSum = 1f;
				}
				else
				{
					weightSum = 1f / weightSum;
				}
				
				

				weight = new BoneWeight();
				var s = 0;
				// There are at most four entries, one per input slot, so each fits a BoneWeight
				// slot; unused slots stay at index 0 with weight 0.
				foreach (var pair in indexToWeight)
				{
					if (pair.Value == 0)continue;
					switch (s++)
					{
						case 0:
							weight.boneIndex0 = pair.Key;
							weight.weight0 = pair.Value * weightSum;
							break;
						case 1:
							weight.boneIndex1 = pair.Key;
							weight.weight1 = pair.Value * weightSum;
							break;
						case 2:
							weight.boneIndex2 = pair.Key;
							weight.weight2 = pair.Value * weightSum;
							break;
						case 3:
							weight.boneIndex3 = pair.Key;
							weight.weight3 = pair.Value * weightSum;
							break;
					}
				}

				weights[i] = weight;
			}

			return weights;
		}

		/// <summary>
		/// Builds one bind pose per kept bone. The first original bone and its original bind pose
		/// give a mapping from root space to mesh space. Each result is that mapping inverted,
		/// followed by the bone's current root-to-local matrix.
		/// </summary>
		Matrix4x4[] MakeBindPose(
			SkinnedMeshRenderer rend,
			List<ModelBone> bones,
			Transform animTrans)
		{
			var matrix = new Matrix4x4[bones.Count];
			
			// Apply Root Bone Anim Matrix
			var rootBoneAt = rend.bones[0];
			var rootBoneSharedMesh = rend.sharedMesh.bindposes[0].inverse;
			var rootBoneAnim = rootBoneAt.worldToLocalMatrix * animTrans.localToWorldMatrix;
			var rootBoneBind =  rootBoneSharedMesh*rootBoneAnim;
			
			for (var i = 0; i < matrix.Length; ++i)
			{
				var boneAt = bones[i].transform.worldToLocalMatrix * animTrans.localToWorldMatrix;
				matrix[i] =(rootBoneBind * boneAt.inverse).inverse;
			}
			
			return matrix;
		}

		bool IsDeleteSelf(ModelMergeBone.IMergeTarget tg)
		{
			return tg.SourcePath != tg.DestinationPath;
		}

		/// <summary>
		/// Matches descendants of SourcePath, and SourcePath itself only when it differs from
		/// DestinationPath. With Src "Hips/Spine" and Dst "Hips", both "Hips/Spine" and
		/// "Hips/Spine/Chest" match; with Src equal to Dst, only "Hips/Spine/Chest" does. The
		/// appended slash keeps "Hips/Spine2" from matching.
		/// </summary>
		public bool ContainsSrc(ModelMergeBone.IMergeTarget tg,string path)
		{
			if(IsDeleteSelf(tg)&&path == tg.SourcePath){
				return true;
			}else if(path.StartsWith(tg.SourcePath + "/")){
				return true;
			}
			return false;
		}
		
		
	}
}
