/*
 * Draws the download states as textures on a RawImage or on a Renderer's main material texture. As
 * with the sprite version, Awake takes the target's current texture as the loading placeholder
 * unless one is assigned, and the error texture defaults to it.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace AlvoVel
{
    public class SImageDownloadBehaviourTexture : SImageDownloadBehaviour
    {
        const string TAG = "SImageDownloadBehaviourTexture";
        public Texture2D loading;
        public Texture2D error;

        protected override void Awake()
        {
            if (!loading)
            {
                if (target is RawImage)
                {
                    // The `as` cast gives null when the current texture is not a Texture2D,
                    // leaving no placeholder.
                    loading = ((RawImage)target).texture as Texture2D;
                }
                if (target is Renderer)
                {
                    loading = ((Renderer)target).material.mainTexture as Texture2D;
                }
            }
            if (!error)
                error = loading;
        }

        protected override void ApplyLoading()
        {
            ApplyTexture(loading);
        }

        protected override void ApplyError()
        {
            ApplyTexture(error);
        }

        protected override void ApplyImage(SImageDownloadManager.SImageInfo img)
        {
            // The shared cached texture is assigned directly; it stays alive while this component
            // holds its reference.
            ApplyTexture(img.texture);
        }

        protected void ApplyTexture(Texture2D img)
        {
            if (target is RawImage)
            {
                ((RawImage)target).texture = img;
            }
            if (target is Renderer)
            {
                ((Renderer)target).material.mainTexture = img;
            }
        }
    }
}
