/*
 * Records a transform's path relative to a given parent and that path's parent part, and caches
 * the transform's world-to-local matrix when SaveData is called.
 */
using UnityEngine;

namespace MIDERIX
{
	public class ModelBone
	{
		public Model        model;
		public Transform    transform;
		public string       path;
		public string       parentPath;
		public Matrix4x4    worldToLocalMatrix;

		public ModelBone(Model model, Transform transform) : this(model.transform, transform)
		{
		}

		public ModelBone(Transform parent, Transform transform)
		{
			this.transform = transform;
            path = transform.Path(parent);
            // For "A/B/C" parentPath is "A/B"; a path with no '/' leaves parentPath null.
            var lastIndexOf = path.LastIndexOf('/');
            if (lastIndexOf != -1)
                parentPath = path.Substring(0, lastIndexOf);

        }

		public void SaveData()
		{
			worldToLocalMatrix = transform.worldToLocalMatrix;
		}
        

	}
}
