/*
 * Draws the download states as sprites on a UI Image or a SpriteRenderer. Awake takes the target's
 * current sprite as the loading placeholder unless one was assigned in the Inspector, and the
 * error sprite falls back to it; the base class calls Awake again once a target is known.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace AlvoVel
{
    public class SImageDownloadBehaviourSprite : SImageDownloadBehaviour
    {
        const string TAG = "SImageDownloadBehaviourSprite";
        public Sprite loading;
        public Sprite error;

        protected override void Awake()
        {
            if (!loading)
            {
                if (target is Image)
                {
                    loading = ((Image)target).sprite;
                }
                if (target is SpriteRenderer)
                {
                    loading = ((SpriteRenderer)target).sprite;
                }
            }
            if (!error)
                error = loading;
        }

        protected override void ApplyLoading()
        {
            
            ApplySprite(loading);
        }

        protected override void ApplyError()
        {

            ApplySprite(error);
        }

        protected override void ApplyImage(SImageDownloadManager.SImageInfo img)
        {
            // A new sprite is built over the whole texture with a centred pivot, e.g. a 256x128
            // texture gives Rect(0,0,256,128).
            ApplySprite(Sprite.Create(img.texture, new Rect(0, 0, img.texture.width, img.texture.height), new Vector2(0.5f,0.5f)));
        }
      
        /// <summary>
        /// A null sprite simply clears the target; targets of any other type are left untouched.
        /// </summary>
        protected void ApplySprite(Sprite img)
        {
            if (target is Image)
            {
                ((Image)target).sprite = img;
            }
            if (target is SpriteRenderer)
            {
                ((SpriteRenderer)target).sprite = img;
            }
        }
    }
}
