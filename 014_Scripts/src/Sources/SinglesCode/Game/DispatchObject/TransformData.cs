/*
 * GetTransformData takes a snapshot of a transform's local values, and CopyTo writes them back to
 * restore the transform after changes.
 */
using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// A saved local position, rotation and scale of a transform.
    /// </summary>
    public struct TransformData
    {
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale;

        /// <summary>
        /// Writes local values only, so the world pose matches the snapshot only under the same
        /// parent.
        /// </summary>
        public void CopyTo(Transform transform)
        {
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
            transform.localScale = localScale;
        }
    }

    public static class TransformDataExtension
    {
        public static TransformData GetTransformData(this Transform transform)
            => new TransformData { localPosition = transform.localPosition, localRotation = transform.localRotation, localScale = transform.localScale };
    }
}
