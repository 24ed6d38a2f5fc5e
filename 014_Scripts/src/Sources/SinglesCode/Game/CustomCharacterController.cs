using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// A capsule that scripts move, like Unity's CharacterController: a move shorter than <see cref="minMoveDistance"/>
    /// is skipped; it moves axis by axis, each part stopping where the sphere at its foot meets another object's collider.
    /// </summary>
    public class CustomCharacterController : SMonoBehaviour
    {
        public float radius = 0.5f;
        public float height = 2f;
        public float skinWidth = 0.08f;
        public float minMoveDistance = 0.001f;

        public float radiusWithoutSkin => radius - skinWidth;

        static readonly RaycastHit[] hits = new RaycastHit[16];

        public CollisionFlags Move(Vector3 motion)
        {
            var flags = CollisionFlags.None;
            if (motion.magnitude < minMoveDistance) return flags;
            for (int axis = 0; axis < 3; axis++)
            {
                var step = Vector3.zero;
                step[axis] = motion[axis];
                float distance = Mathf.Abs(motion[axis]), free = distance;
                if (distance == 0f) continue;
                int count = Physics.SphereCastNonAlloc(new Ray(transform.position + Vector3.up * radius, step), radius, hits, distance, ~0, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < count; i++)
                    if (hits[i].collider.gameObject != gameObject) free = Mathf.Min(free, hits[i].distance);
                transform.position += step * (free / distance);
                if (free < distance) flags |= axis != 1 ? CollisionFlags.Sides : motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
            }
            return flags;
        }

        /// <summary>A fall step: moved like <see cref="Move"/>.</summary>
        public CollisionFlags Gravity(Vector3 motion) => Move(motion);
    }
}
