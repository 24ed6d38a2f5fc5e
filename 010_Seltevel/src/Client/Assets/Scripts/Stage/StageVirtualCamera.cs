/*
 * A scene viewpoint that registers with StageCamera while it is enabled. It provides its own
 * position, clip distances and completion flag, and it aims at the current avatar when there is
 * one.
 */
using Seltevel;
using UnityEngine;

namespace Seltevel
{
    public class StageVirtualCamera : SMonoBehaviour, StageCamera.IVirtualCamera
    {
        const string TAG = "StageVirtualCamera";

        [SerializeField]
        private bool m_isComplete = false;
        [SerializeField]
        private float m_nearClip;
        [SerializeField]
        private float m_farClip;

        public Vector3 position => transform.position;
        /// <summary>
        /// Aims at the avatar's collider bounds center, or at its pivot if it has no collider; with
        /// no avatar, aims one unit ahead along the transform's forward.
        /// </summary>
        public Vector3 lookAtPosition
        {
            get
            {
                var avatar = ItemManager.main.CurrentAvatarBehaviour;
                if (avatar != null)
                {
                    var col = avatar.GetComponent<Collider>();
                    if (col != null)
                    {
                        return col.bounds.center;
                    }
                    else
                    {
                        return avatar.transform.position;
                    }
                }
                else
                {
                    return transform.position + transform.forward;
                }
            }
        }
        public bool isComplete
        {
            get => m_isComplete;
            set => m_isComplete = value;
        }
        public float nearClip
        {
            get => m_nearClip;
            set => m_nearClip = value;
        }
        public float farClip
        {
            get => m_farClip;
            set => m_farClip = value;
        }

        /// <summary>
        /// Registration follows the enabled state, so disabling the object removes it from
        /// StageCamera.
        /// </summary>
        private void OnEnable()
        {
            StageCamera.AddCamera(this);
        }
        private void OnDisable()
        {
            StageCamera.RemoveCamera(this);
        }
    }
}
