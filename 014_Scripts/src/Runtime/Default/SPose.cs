/*
 * A serializable struct, so assigning it copies all three fields; its default has zero vectors and
 * an all-zero quaternion, not identity.
 */
using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// A position, rotation and scale.
    /// </summary>
    [System.Serializable]
    public struct SPose
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;

        public SPose(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }
    }
}
