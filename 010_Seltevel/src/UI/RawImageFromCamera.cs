/*
 * Renders a camera into a RenderTexture and shows it in the sibling RawImage. The texture size in
 * pixels is the image's share of the root canvas, multiplied by the screen size and by
 * scaleFactor. Whenever the rect changes, the size is recomputed, and the texture is replaced only
 * when the width or height differs. On disable the texture is detached from both the camera and
 * the image and destroyed. It is rebuilt on the next enable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seltevel
{
    [RequireComponent(typeof(RawImage))]
    public class RawImageFromCamera : UIBehaviour
    {
        public Camera cam;
        public int depthBuffer = 24;
        public float scaleFactor = 1;
        public RenderTextureFormat format;
        RenderTexture rt;
        RawImage img;

        protected override void Awake()
        {
            this.img = base.GetComponent<RawImage>();
        }

        protected override void OnEnable()
        {
            img.enabled = true;
            OnRectTransformDimensionsChange();
        }

        protected override void OnDisable()
        {
            // The camera and image let go of the texture before it is destroyed.
            cam.targetTexture = null;
            img.texture = null;
            if (rt != null) { Destroy(rt); }
            rt = null;
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // This returns early while Awake has not yet cached the RawImage.
            if (img == null) { return; }
            RectTransform trr = this.transform as RectTransform;
            if (trr == null) return;

            var canvas = base.GetComponentInParent<Canvas>();
            if (!canvas) return;
            // Walks up to the root canvas so the ratio is taken against the full screen-space
            // canvas. If no parent canvas is found, the walk stops at the last canvas reached.
            while (canvas && !canvas.isRootCanvas)
            {
                var parentTransform = canvas.transform.parent;
                var c = parentTransform != null ? parentTransform.GetComponentInParent<Canvas>() : null;
                if (c == null)
                {
                    break;
                }
                else
                {
                    canvas = c;
                }
            }
            var imgRect = trr.rect;
            var canvRect = (canvas.transform as RectTransform).rect;
            // An image 960 units wide on a 1920-unit canvas, on a 1080-pixel-wide screen with
            // scaleFactor 1, gives a texture 540 pixels wide.
            var cw = (int)(imgRect.width / canvRect.width * Screen.width * scaleFactor);
            var ch = (int)(imgRect.height / canvRect.height * Screen.height * scaleFactor);
            // An unchanged size keeps the current texture, so layout passes do not reallocate it.
            if (rt != null
                && cw == rt.width
                    && ch == rt.height) return;

            if (rt != null) { Destroy(rt); }
            rt = new RenderTexture(cw, ch, depthBuffer, format, 0);
            img.texture = rt;
            cam.targetTexture = rt;
        }
    }

}
