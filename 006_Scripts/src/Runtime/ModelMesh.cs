/*
 * Holds editable copies of a Mesh's vertex, normal, tangent, color, four UV channel, triangle,
 * bone-weight and bindpose arrays; the constructor reads them, ResolveBindingPoseError rewrites
 * positions and bindposes in place, and ApplyMesh writes every array back to the same Mesh.
 */
using UnityEngine;

namespace MIDERIX
{
	public class ModelMesh
	{
		public const int UV_COUNT = 4;

		public Model model;

		public Mesh        mesh;
		public Vector3[]   vertices;
		public Vector3[]   normals;
		public Vector4[]   tangents;
		public Vector2[][] uv;
		public Color[]     colors;

		public BoneWeight[]  boneWeights;
		public Matrix4x4[]   bindposes;
		public int[]         triangles;

		public ModelMesh() { }

		public ModelMesh(Model model, Mesh mesh)
		{
			this.model = model;
			this.mesh  = mesh;

			vertices   = mesh.vertices;
			normals    = mesh.normals;
			tangents   = mesh.tangents;
			colors     = mesh.colors;
			triangles  = mesh.triangles;
			
			boneWeights = mesh.boneWeights;
			bindposes   = mesh.bindposes;

			uv = new Vector2[UV_COUNT][];
			uv[0] = mesh.uv;    
			uv[1] = mesh.uv2;    
			uv[2] = mesh.uv3;    
			uv[3] = mesh.uv4;    
		}

		public void ApplyMesh()
		{
			// Vertices are set before triangles so the triangle indices are checked against the
			// new vertex count.
			mesh.vertices    = vertices;
			mesh.normals     = normals;
			mesh.tangents    = tangents;
			mesh.colors      = colors;
			mesh.triangles   = triangles;
			mesh.boneWeights = boneWeights;
			mesh.bindposes   = bindposes;


			mesh.uv = uv[0];
			mesh.uv2 = uv[1];
			mesh.uv3 = uv[2];
			mesh.uv4 = uv[3];


		}

		/// <summary>
		/// Unity的bug。当设置的根据渲染器上挂的全部骨骼去计算BindingPose的时候，这个结果的精度是不合理的。
		/// 当设置的仅针对第一个骨骼去计算BindingPose的时候，这个结果的精度是合理的。
		/// 所以这个函数修正了挂不在同一个根骨骼上的多个网格的顶点的放置错误问题。
		/// </summary>
		public void ResolveBindingPoseError(SkinnedMeshRenderer renderer)
		{
			var bones = renderer.bones;

			// first stays 0 when no bone is assigned.
			int first = 0;
			for (int i = 0, len = bones.Length; i < len; ++i)
			{
				if(bones[i])
				{
					first = i;
					break;
				}
			}

			var   bone     = bones[first];
			var   bind     = bindposes[first].inverse;
			// tmp maps model-local space into the bone's current local space and bind maps that
			// back to mesh space, so redo carries mesh-space points into the model's local space;
			// if the bone's current pose relative to the model equals its bind pose, undo is
			// identity and vertices stay put.
			var   tmp      = bone.worldToLocalMatrix * model.transform.localToWorldMatrix;
			var   undo     = bind * tmp;
			var   redo     = undo.inverse;


			for (int i = 0; i < vertices.Length; ++i)
			{
				vertices[i] = redo.MultiplyPoint(vertices[i]);
				normals[i]  = redo.MultiplyVector(normals[i]);
			}

			// Tangents are optional; an empty array is left alone.
			if(tangents.Length != 0)
				for (int i = 0; i < vertices.Length; ++i)
				{
					tangents[i] = redo * tangents[i];
				}


		
			for (int i = 0; i < bindposes.Length; i++)
			{
				if(bones[i])
				{
					// The new bindposes match the re-expressed vertices; slots whose bone is null
					// keep their old value.
					bindposes[i] = bones[i].worldToLocalMatrix * model.transform.localToWorldMatrix;
				}
			}
		}
    }
}
