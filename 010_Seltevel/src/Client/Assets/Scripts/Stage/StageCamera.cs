/*
 * Drives the stage camera from LateUpdate: the rig transform eases toward the current avatar, and
 * the camera transform eases toward whichever virtual camera was pushed last onto a static stack,
 * falling back to defaultCam when the stack is empty. Clip planes and the depth-of-field focus
 * follow the same pose. Other code pushes and pops poses through AddCamera and RemoveCamera, can
 * snap the rig to an offset from the avatar, and can redirect the camera into a lazily created
 * render texture until ReleaseRT restores screen output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using BeautifyEffect;
using AlvoVel;
using UnityEngine.SceneManagement;

namespace Seltevel {
    public class StageCamera : SingletonBehaviour<StageCamera> {
        const string TAG = "StageCamera";
        public Camera cam;
        public Beautify camBeautify;
        public Transform camTrans;
        public StageVirtualCamera defaultCam;

        RenderTexture rt;

        [Header ("TrackingCharacter")]
        public float trackSpeedPos = 10;
        public float trackSpeedLook = 10;
        public Vector3 trackSpeedCharacter = new Vector3 (1, 10, 1);

        public interface IVirtualCamera {
            UnityEngine.Vector3 position { get; }
            UnityEngine.Vector3 lookAtPosition { get; }
            float nearClip { get; }
            float farClip { get; }

            bool isComplete { get; }
        }

        public class VirtualCamera {
            public Vector3 position;
        }

        /// <summary>
        /// Static, so every StageCamera shares one stack; the last entry added is current, and
        /// RemoveCamera drops only its first match.
        /// </summary>
        static List<IVirtualCamera> poses = new List<IVirtualCamera> ();

        public static void AddCamera (IVirtualCamera cam) {
            // A camera that already reports isComplete is never pushed.
            if (cam.isComplete)
                return;
            poses.Add (cam);
        }
        public static void RemoveCamera (IVirtualCamera cam) {
            poses.Remove (cam);
        }

        IVirtualCamera current {
            get {
                if (poses.Count <= 0)
                    return defaultCam;
                return poses.GetLast ();
            }
        }

        protected override void Awake () {
            base.Awake ();
        }
        void LateUpdate () {
            UpdateCamera (Time.deltaTime);
        }

        public void UpdateCamera (float deltaTime) {
            var controller = ItemManager.main.CurrentAvatarBehaviour;
            // Without a current avatar nothing moves, including clip planes and focus.
            if (controller) {
                var oldPos = transform.position;
                var character = controller.transform.position;
                // Mathf.Lerp clamps t to 0..1, so each axis closes speed times deltaTime of the
                // gap per frame: y speed 10 at 0.016 s covers 16%, and a frame of 0.1 s or longer
                // snaps fully.
                character.x = Mathf.Lerp (oldPos.x, character.x, trackSpeedCharacter.x * deltaTime);
                character.y = Mathf.Lerp (oldPos.y, character.y, trackSpeedCharacter.y * deltaTime);
                character.z = Mathf.Lerp (oldPos.z, character.z, trackSpeedCharacter.z * deltaTime);
                transform.position = character;

                var nearClip = Mathf.Lerp (cam.nearClipPlane, current.nearClip, trackSpeedPos * deltaTime);
                var farClip = Mathf.Lerp (cam.farClipPlane, current.farClip, trackSpeedPos * deltaTime);
                // Changes of 0.0001 or less are not written, so settled planes stop being
                // reassigned.
                if (Mathf.Abs (cam.nearClipPlane - nearClip) > 0.0001f) {
                    cam.nearClipPlane = nearClip;
                }
                if (Mathf.Abs (cam.farClipPlane - farClip) > 0.0001f) {
                    cam.farClipPlane = farClip;
                }
                CamLerp (current.position, trackSpeedPos * deltaTime, current.lookAtPosition, trackSpeedLook * deltaTime);
                camBeautify.depthOfFieldTargetFocus = controller.GetBone (HumanBodyBones.Head);
            }
        }

        void CamLerp (Vector3 tPos, float tSpeed, Vector3 lPos, float lSpeed) {
            var pos = camTrans.position;
            var rot = camTrans.rotation;

            pos = Vector3.Lerp (pos, tPos, tSpeed);
            // The look direction is taken from the new position, so the rotation aims from where
            // the camera is this frame.
            var lt = Quaternion.LookRotation (lPos - pos);
            rot = Quaternion.Lerp (rot, lt, lSpeed);
            camTrans.SetPositionAndRotation (pos, rot);
        }
        public RenderTexture CaptureRT (bool forceRender = false) {
            EnsureRenderTexture ();
            cam.targetTexture = rt;
            if (forceRender)
                cam.Render ();
            return rt;
        }
        public void ReleaseRT () {
            // Only detaches the texture; rt is kept for the next CaptureRT.
            cam.targetTexture = null;
        }

        void EnsureRenderTexture () {
            if (rt == null) {
                // Sized to the screen at first use and then reused, even if the screen size
                // changes later.
                rt = new RenderTexture (Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
            }
        }

		[Tooltip("이것은 멋있는 오프셋입니다!")]
        public Vector3 awesomeOffset;
		public void MoveToAwesomePose() {
			MoveToOffset(awesomeOffset);
		}
		public void MoveToOffset(Vector3 offset) {
            var character = ItemManager.main.CurrentAvatarBehaviour;
            if (character) {
                // The offset is applied once; the next UpdateCamera eases the rig back toward the
                // avatar.
                transform.position = character.transform.position + offset;
            }
		}
    }
}
