// Stand-in for UnityEngine.CharacterController: a capsule that scripts move, stopped and slid along the other solid colliders' bounds axis by axis.
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
        public float skinWidth { get; set; } = 0.08f;
        public float minMoveDistance { get; set; } = 0.001f;

        public override Bounds bounds => WorldBounds(transform, center, new Vector3(radius, Mathf.Max(height * 0.5f, radius), radius));

        /// <summary>Moves by the motion, each axis (x, z, then y) up to the first solid collider across its way; says which sides touched.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            var flags = CollisionFlags.None;
            if (!enabled || motion.magnitude < minMoveDistance) return flags;
            const float eps = 1e-4f;
            var box = bounds;
            var moved = Vector3.zero;
            var others = Physics.Colliders(~0, QueryTriggerInteraction.Ignore);
            foreach (int axis in new[] { 0, 2, 1 })
            {
                float d = motion[axis];
                if (d == 0f) continue;
                foreach (var other in others)
                {
                    if (other.gameObject == gameObject) continue;
                    var o = other.bounds;
                    bool across = true;
                    for (int i = 0; i < 3; i++)
                        if (i != axis && !(box.min[i] < o.max[i] - eps && box.max[i] > o.min[i] + eps)) across = false;
                    if (!across) continue;
                    if (d > 0f && box.max[axis] <= o.min[axis] + eps) d = Mathf.Max(0f, Mathf.Min(d, o.min[axis] - box.max[axis]));
                    else if (d < 0f && box.min[axis] >= o.max[axis] - eps) d = Mathf.Min(0f, Mathf.Max(d, o.max[axis] - box.min[axis]));
                }
                if (d != motion[axis]) flags |= axis != 1 ? CollisionFlags.Sides : motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
                box.center[axis] += d;
                moved[axis] = d;
            }
            transform.position += moved;
            return flags;
        }
    }
}
