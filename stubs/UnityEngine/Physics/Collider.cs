// Stand-in for UnityEngine.Collider and BoxCollider: shapes that the physics queries test by their world-space bounds.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The world-space box around the shape.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The world box around a local box of the transform.</summary>
        internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 extents)
        {
            var m = t.localToWorldMatrix;
            Vector3 x = m.MultiplyVector(new Vector3(extents.x, 0f, 0f)), y = m.MultiplyVector(new Vector3(0f, extents.y, 0f)), z = m.MultiplyVector(new Vector3(0f, 0f, extents.z));
            return new Bounds(m.MultiplyPoint3x4(center), BoxExtents(x, y, z) * 2f);
        }

        /// <summary>The axis-aligned half size of a box whose half axes are x, y and z.</summary>
        internal static Vector3 BoxExtents(Vector3 x, Vector3 y, Vector3 z)
            => new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x), Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// This stub ignores enabled. Unity gives empty bounds for a disabled collider.
        /// </summary>
        public override Bounds bounds => WorldBounds(transform, center, size * 0.5f);
    }
}
