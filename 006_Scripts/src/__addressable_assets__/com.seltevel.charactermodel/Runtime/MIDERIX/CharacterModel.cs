/*
 * Builds a character's appearance from loaded parts and then optimizes it. CreateParts clears the
 * object's children, loads the culled parts and polls until all loads complete. It feeds each
 * loaded model to Prebuilder with a filter that keeps only the chosen hair, builds, rebinds the
 * Animator and runs Optimize, which applies the enabled merge passes to Prebuilder.Result in a
 * fixed order. PrepareWeighter loads weight parameters into Weighter and UpdateWeights applies
 * them. Each async method is guarded by IsProcessing, so a call made while another runs returns at
 * once and does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LitJson;
using AlvoVel;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

namespace MIDERIX
{
	public class CharacterModel : SMonoBehaviour
	{
		private const string TAG = "CharacterModel";

		public readonly PartsContainer Parts = new PartsContainer();

		public readonly ModelMaker Prebuilder = new ModelMaker();

		public readonly ModelWeighter Weighter = new ModelWeighter();


		public bool useMergeUv = true;

		public bool useMergeMesh = true;

		public bool useMergeVertex = true;

		public bool useMergeBone = true;

		public float MergeVertexDistance
		{
			get => mMergeVertexDistance;
			set => mMergeVertexDistance = value;
		}
		
		
		public float MergeVertexNormalAngles
		{
			get => mMergeVertexNormalAngles;
			set => mMergeVertexNormalAngles = value;
		}

		public float MergeVertexUvDistance
		{
			get => mMergeVertexUvDistance;
			set => mMergeVertexUvDistance = value;
		}
		
		[SerializeField] private float mMergeVertexDistance = 0.001f;

		[SerializeField] private float mMergeVertexNormalAngles = 15;

		[SerializeField] private float mMergeVertexUvDistance = 0.0001f;


		[SerializeField] public Weight[] Weights;

		[SerializeField] public MergeBone[] MergeBones;


		[NonSerialized] private bool isProcessing;

		public bool IsProcessing
		{
			get => isProcessing;
			private set => isProcessing = value;
		}


		public string ClassId { get; set; }
		
		public string creationStack;

		void Awake()
		{
			creationStack=Environment.StackTrace;
		}

		public CharacterModel()
		{
			creationStack=Environment.StackTrace;
		}

		/// <summary>
		/// Loads and attaches appearance parts
		/// </summary>
		public async Task CreateParts()
		{
			if (IsProcessing) return;
			IsProcessing = true;

			try
			{
				await CoroutineHelper.FixUnityThreadAsync();
				transform.DestroyChildrenImmediate();

				if (Parts.Count > 0)
				{
					RequestCompletion comp = new RequestCompletion();
					
					var parts = Parts.GetCulledParts().ToPList();

					foreach (var part in parts)
					{
						part.Load(comp);
					}

					// Completion is only seen through comp, so a load that never completes keeps
					// this loop polling.
					while (!comp.IsComplete)
					{
						await Task.Delay(10);
					}

					string classId = null;

					Prebuilder.Clear();
					Prebuilder.transform = transform;
					
					var targetHairId = "Hair_" + Parts.HairId;

					// The parameter is a renderer, and its object name is tested. With HairId
					// "03", "Hair_03" and "Hair_03_Back" pass, "Hair_030" and "Hair_04" fail, and
					// any name not starting with "Hair_" passes.
					Prebuilder.rendererFilter = mesh => {
						var name = mesh.name;
						if (name.StartsWith("Hair_"))
						{
							if (name == targetHairId)
							{
								return true;
							}
							else if (name.StartsWith(targetHairId))
							{
								if (name.Length > targetHairId.Length && name[targetHairId.Length] == '_')
								{
									return true;
								}
							}
							
							return false;
						}
						else
						{
							return true;
						}
					};
					
					foreach (var part in parts)
					{
						if(part.Model)
						{
							Prebuilder.AddModel(part.Model);
							classId ??= part.ClassId;
						}
					}

					await Prebuilder.Build();

					await CoroutineHelper.FixUnityThreadAsync();

					// apply avatar so Rebind can get weight parameters.
					var anim = transform.GetComponent<Animator>();
					if (anim)
					{
						anim.Rebind();
					}

					// The flag is cleared here because Optimize returns at once while it is set;
					// finally clears it again on every path.
					IsProcessing = false;
					await Optimize();
				}
			}
			finally
			{
				IsProcessing = false;
			}
		}

		/// <summary>
		/// Prepare the weight parameter based on loaded model
		/// </summary>
		public Task PrepareWeighter<T>()
			where T : IWeightParameter
		{
			using var temp = Weights.Cast<T>().ToPList();
			return PrepareWeighter(temp);
		}
		
		/// <summary>
		/// Replaces the whole parameter list rather than adding to it, then has Weighter prepare
		/// against this object's transform.
		/// </summary>
		public async Task PrepareWeighter<T>(IList<T> weightParameters)
			where T : IWeightParameter
		{
			if (IsProcessing) return;
			try
			{
				IsProcessing = true;

				await CoroutineHelper.FixUnityThreadAsync();

				Weighter.Target = transform;
				Weighter.Parameters.Clear();

				Weighter.Parameters.AddRange(weightParameters.Cast<IWeightParameter>());

				Weighter.Prepare();
			}
			finally
			{
				IsProcessing = false;
			}
		}

		public async Task UpdateWeights()
		{
			if (IsProcessing) return;

			try
			{
				IsProcessing = true;

				await CoroutineHelper.FixUnityThreadAsync();

				Weighter.Process();
			}
			finally
			{
				IsProcessing = false;
			}
		}

		/// <summary>
		/// Optimize each part.
		/// Merge vertices and combine bone transforms
		/// </summary>
		public async Task Optimize()
		{
			if (IsProcessing) return;
			IsProcessing = true;
			
			try
			{
				Model model=Prebuilder.Result;
				
				if (useMergeUv)
				{
					await ModelMergeUV.Run(model);
				}

				if (useMergeMesh)
				{
					await ModelMergeMesh.Run(model);
				}
				
				if (useMergeVertex)
				{
					await ModelMergeVertex.Run(model, MergeVertexDistance,MergeVertexUvDistance, MergeVertexNormalAngles);
				}

				// Bone merging runs only after ApplyMesh, and only when it is enabled and
				// MergeBones is non-null and non-empty.
				await Task.Yield();
				
				model.ApplyMesh();

				if (useMergeBone && MergeBones?.Length > 0)
				{
					await ModelMergeBone.Run(model, MergeBones);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				IsProcessing = false;
			}
		}

		/// <summary>
		/// Copies each chain's master value to the rest of that chain, where a ChainId of 0 means
		/// unchained. Say indices 1, 3 and 4 share ChainId 5: index 1 is the master, so 3 and 4
		/// receive its Value and copy nothing themselves.
		/// </summary>
		public void SetupWeightChaining()
		{
			for (int i = 0; i < Weighter.Parameters.Count; i++)
			{
				var param = Weighter.Parameters[i];
				if (param.ChainId == 0)
				{
					continue;
				}

				if (IsMasterWeightParameter(param))
				{
					for (int j = i + 1, len = Weighter.Parameters.Count; j < len; j++)
					{
						var parameter = Weighter.Parameters[j];
						if (parameter.ChainId == param.ChainId)
						{
							parameter.Value = param.Value;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true for unchained parameters and for the first list entry with a given ChainId,
		/// compared by reference. A later entry of the same chain returns false. A chained
		/// parameter that is not in the list counts as master only if no listed entry shares its
		/// chain.
		/// </summary>
		public bool IsMasterWeightParameter(IWeightParameter weight)
		{
			if (weight.ChainId != 0)
			{
				for (int i = 0; i < Weighter.Parameters.Count; i++)
				{
					var param = Weighter.Parameters[i];
					if (param == weight)
					{
						return true;
					}else if (param.ChainId == weight.ChainId)
					{
						return false;
					}
				}
			}

			return true;
		}

		[Serializable]
		public class Weight : IWeightParameter
		{
			/// <summary>
			/// Unity serializes these m_ fields, and FormerlySerializedAs reads data saved under
			/// the old names. JsonIgnore hides them from LitJson, which sees the properties
			/// instead.
			/// </summary>
			[SerializeField, JsonIgnore] [FormerlySerializedAs("Name")]
			public string m_Name;

			[SerializeField, JsonIgnore] [FormerlySerializedAs("CanEdit")]
			public bool m_CanEdit;

			[SerializeField, JsonIgnore] [FormerlySerializedAs("ChainId")]
			public int m_ChainId;

			[SerializeField, JsonIgnore] [FormerlySerializedAs("TargetBonePath")]
			public string m_TargetBonePath;

			[SerializeField, JsonIgnore] [FormerlySerializedAs("Type")]
			public EWeightParameterType m_Type;

			[SerializeField, JsonIgnore] [FormerlySerializedAs("TypeValueMin")]
			public Vector3 m_TypeValueMin;

			[SerializeField, JsonIgnore] [FormerlySerializedAs("TypeValueMax")]
			public Vector3 m_TypeValueMax;

			public string Name
			{
				get => m_Name;
				set => m_Name = value;
			}

			public bool CanEdit
			{
				get => m_CanEdit;
				set => m_CanEdit = value;
			}

			public int ChainId
			{
				get => m_ChainId;
				set => m_ChainId = value;
			}

			public string TargetBonePath
			{
				get => m_TargetBonePath;
				set => m_TargetBonePath = value;
			}


			public EWeightParameterType Type
			{
				get => m_Type;
				set => m_Type = value;
			}

			public Vector3 TypeValueMin
			{
				get => m_TypeValueMin;
				set => m_TypeValueMin = value;
			}

			public Vector3 TypeValueMax
			{
				get => m_TypeValueMax;
				set => m_TypeValueMax = value;
			}


			/// <summary>
			/// Runtime values kept out of JSON; being auto-properties, they are not serialized by
			/// Unity either.
			/// </summary>
			[JsonIgnore] public float DefaultValue { get; set; }
			[JsonIgnore] public float RandomValueMin { get; set; }
			[JsonIgnore] public float RandomValueMax { get; set; }
			[JsonIgnore] public float Value { get; set; }
			[JsonIgnore] public Transform TargetBone { get; set; }

			/// <summary>
			/// MemberwiseClone is shallow, so the clone shares the same TargetBone reference while
			/// the vectors are copied.
			/// </summary>
			public IWeightParameter Clone()
			{
				return (IWeightParameter)MemberwiseClone();
			}
		}

		[Serializable]
		public class MergeBone : ModelMergeBone.IMergeTarget
		{
			public string Name;
			public string Src;
			public string Dst;

			/// <summary>
			/// True when source and destination differ, and then the source bone itself is merged
			/// along with its descendants.
			/// </summary>
			[JsonIgnore] public bool IsDeleteSelf => SourcePath != DestinationPath;

			[JsonIgnore]
			public string SourcePath {
				get => Src;
				set => Src = value;
			}
			[JsonIgnore]
			public string DestinationPath {
				get => Dst;
				set => Dst = value;
			}
			
			/// <summary>
			/// Explicit implementation backed by the public field below, which defaults to true, so
			/// merged bones are destroyed unless this is turned off.
			/// </summary>
			[JsonIgnore] bool ModelMergeBone.IMergeTarget.IsDeleteBone => IsDeleteBone;
			
			public bool IsDeleteBone = true;
		}
	}
}
