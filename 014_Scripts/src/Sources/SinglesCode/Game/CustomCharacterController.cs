using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// A capsule that scripts move, like Unity's CharacterController: a move shorter than <see cref="minMoveDistance"/>
    /// is skipped; the engine has no colliders to stop it, so each move reports no collision.
    /// </summary>
    public class CustomCharacterController : SMonoBehaviour
    {
        public float radius = 0.5f;
        public float height = 2f;
        public float skinWidth = 0.08f;
        public float minMoveDistance = 0.001f;

        public float radiusWithoutSkin => radius - skinWidth;

        public CollisionFlags Move(Vector3 motion)
        {
            if (motion.magnitude >= minMoveDistance) transform.position += motion;
            return CollisionFlags.None;
        }

        /// <summary>A fall step: moved like <see cref="Move"/>.</summary>
        public CollisionFlags Gravity(Vector3 motion) => Move(motion);
    }
}
