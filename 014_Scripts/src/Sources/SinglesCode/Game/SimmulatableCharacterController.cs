using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// A capsule mover that can first try a move: Simmulate says where a motion would end and whether it can be
    /// made, Move makes it. The capsule stands on the ground (y = 0) and steps up to stepOffset.
    /// </summary>
    public class SimmulatableCharacterController : SMonoBehaviour
    {
        public LayerMask raycastMask = -1;
        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 center = new Vector3(0f, 1f, 0f);
        public float stepOffset = 0.3f;
        /// <summary>Whether Move first checks the motion with Simmulate.</summary>
        public bool useMoveSimmulation;

        public bool IsGround => transform.position.y <= stepOffset;

        /// <summary>Where the motion would take the capsule, kept on the ground; true when it can get there.</summary>
        public bool Simmulate(Vector3 motion, out Vector3 endPos)
        {
            endPos = transform.position + motion;
            if (endPos.y < 0f) endPos.y = 0f;
            return endPos.y - transform.position.y <= stepOffset;
        }

        public void Move(Vector3 motion)
        {
            if (Simmulate(motion, out var endPos) || !useMoveSimmulation) transform.position = endPos;
        }
    }
}
