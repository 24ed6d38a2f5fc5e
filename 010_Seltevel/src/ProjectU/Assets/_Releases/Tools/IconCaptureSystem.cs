/*
 * Renders a prefab to a Texture2D icon. Capture clones the target under tempTransform, strips its
 * behaviours, frames its renderer bounds with cam, renders into a temporary render texture of the
 * given size and copies the pixels into a texture. The clone is always destroyed afterwards.
 */
using UnityEngine;

namespace Seltevel
{
    [ExecuteAlways]
    public class IconCaptureSystem : SingletonBehaviour<IconCaptureSystem>
    {
        public Vector2Int size;
        public Camera cam;
        public float scaleFactor;
        public Transform tempTransform;

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        public Texture2D Capture(GameObject targetGo, Texture2D tex = null)
        {
            tempTransform.gameObject.SetActive(false);
            // tempTransform is inactive here, so the clone is created inactive and its behaviours
            // do not run Awake before they are stripped.
            GameObject instance = Instantiate(targetGo, tempTransform, false);

            try
            {
                foreach(Behaviour component in instance.GetComponentsInChildren<Behaviour>(true))
                {
                    Destroy(component);
                }

                instance.transform.ResetLocal();

                tempTransform.gameObject.SetActive(true);

                // The bounds start as a zero-size box at the clone's position, so that point is
                // always inside the bounds even when the clone has no renderers.
                Bounds bounds = new Bounds(instance.transform.position, Vector3.zero);

                foreach(Renderer r in instance.GetComponentsInChildren<Renderer>())
                {
                    bounds.Encapsulate(r.bounds);
                }

                RenderTexture active = RenderTexture.active;
                RenderTexture temporary = RenderTexture.GetTemporary(size.x, size.y, 24, RenderTextureFormat.ARGB32);
                RenderTexture.active = temporary;
                GL.Clear(true, true, Color.clear);
                // The camera sits along the clone's local forward axis, at bounds.size.MaxValue()
                // times scaleFactor, and then turns toward the bounds centre.
                cam.transform.position = instance.transform.localToWorldMatrix.MultiplyPoint(Vector3.forward * (bounds.size.MaxValue() * scaleFactor));
                cam.transform.LookAt(bounds.center);
                cam.targetTexture = temporary;
                cam.Render();
                cam.targetTexture = null;

                if(!tex)
                {
                    tex = new Texture2D(temporary.width, temporary.height, TextureFormat.ARGB32, false);
                }

                // ReadPixels copies from RenderTexture.active, which is why the temporary texture
                // was made active above. The previous active texture is restored only after this
                // copy.
                tex.ReadPixels(new Rect(0, 0, temporary.width, temporary.height), 0, 0);
                tex.Apply();
                RenderTexture.active = active;
                RenderTexture.ReleaseTemporary(temporary);

                return tex;
            }
            finally
            {
                // Runs on success and on exceptions, so the clone never remains under
                // tempTransform.
                DestroyImmediate(instance);
            }
        }
    }
}
