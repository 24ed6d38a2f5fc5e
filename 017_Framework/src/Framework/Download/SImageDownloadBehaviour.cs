/*
 * Shows a downloaded image on a UI or scene object, with a placeholder while it loads and an error
 * picture if it fails. Download picks a subclass from the component the object carries, and
 * DownloadImage stores the target, path and caller callback, starting a request only while the
 * component is active and enabled. SImageDownloadManager.main answers through OnCallback, which
 * drops stale or late answers, takes a reference on the shared image and hands it to the subclass.
 * Deactive gives that reference back on disable or before the next image, so the manager can free
 * unused textures.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace AlvoVel
{
    /// <summary>
    /// Subclasses decide how loading, error and image states are drawn on the target; this class
    /// owns the reference counting and callback flow.
    /// </summary>
    public abstract class SImageDownloadBehaviour : SMonoBehaviour
    {
        const string TAG = "SImageDownloadBehaviour";
        protected UnityEngine.Object target;
        protected string path;
        protected bool save;
        
        /// <summary>
        /// Caller callback for the current path; it is called at most once and then cleared, with
        /// null on failure or cancellation.
        /// </summary>
        System.Action<SImageDownloadBehaviour> callback;
        /// <summary>
        /// Image whose reference this component holds; it must be released before it is replaced.
        /// </summary>
        protected SImageDownloadManager.SImageInfo loadedImage;


        protected abstract void ApplyLoading();
        protected abstract void ApplyError();
        protected abstract void ApplyImage(SImageDownloadManager.SImageInfo img);
        
        /// <summary>
        /// Order matters: SpriteRenderer is a Renderer, so it is tested before the generic Renderer
        /// case, which would otherwise pick the texture subclass for it. An existing downloader on
        /// the object is reused whatever its subclass is.
        /// </summary>
        public static void Download(GameObject go, string path, bool save = true, bool loadBackground = false, System.Action<SImageDownloadBehaviour> callback = null)
        {
            var downloader = go.GetComponent<SImageDownloadBehaviour>();
            UnityEngine.Object target = go.GetComponent<Image>();
            if (target)
            {
                if (!downloader)
                    downloader = go.AddComponent<SImageDownloadBehaviourSprite>();
            }
            else
            {
                target = go.GetComponent<SpriteRenderer>();
                if (target)
                {
                    if (!downloader)
                        downloader = go.AddComponent<SImageDownloadBehaviourSprite>();
                }
                else
                {
                    target = go.GetComponent<RawImage>();
                    if (target)
                    {
                        if (!downloader)
                            downloader = go.AddComponent<SImageDownloadBehaviourTexture>();
                    }
                    else
                    {
                        target = go.GetComponent<Renderer>();
                        if (target)
                        {
                            if (!downloader)
                                downloader = go.AddComponent<SImageDownloadBehaviourTexture>();
                        }
                        else
                        {
                            // No supported component, so the caller hears null at once and nothing
                            // is added.
                            callback?.Invoke(null);
                            SLog.ErrorCtx(go, TAG, $"Unkown Target Type {go.transform.Path()}");
                            return;
                        }
                    }
                }
            }

            downloader.DownloadImage(target, path, save, loadBackground, callback);
        }

        protected virtual void Awake()
        {

        }

        protected virtual void OnEnable()
        {
            if (path != null) // added to an active object, it is enabled before Download gives it a path
                StartDownload();
        }

        protected virtual void OnDisable()
        {
            // Releasing on disable lets a hidden object's texture count as unused; OnEnable asks
            // again for the same path.
            Deactive();
        }

        void StartDownload()
        {
            ApplyLoading();

            SImageDownloadManager.main.DownloadImage(path, OnCallback, save);
        }

        void OnCallback(SImageDownloadManager.SImageInfo img)
        {
            if (img.url != path) return; // an earlier path's answer: DownloadImage has told its caller and asked for another
			// `!this` catches a destroyed component; an answer arriving after it was disabled is
			// treated as cancelled.
			if (!this || !isActiveAndEnabled)
			{
                callback?.Invoke(null);
                callback = null;
                return;
			}

			// Releases any previous image before taking the new one, so a reference is never held
			// twice.
			Deactive();

			if (img.error.IsExists())
            {
                SLog.Error(TAG, $"Download Error: {img.error}. (url: {img.url})");
                ApplyError();

                callback?.Invoke(null);
                callback = null;
            }
            else
            {
                loadedImage = img;
                // Counted while shown; the matching RemoveReference is in Deactive.
                loadedImage.AddReference();
                ApplyImage(img);

                callback?.Invoke(this);
                callback = null;
            }
        }

        void Deactive()
        {
            if (loadedImage != null)
            {
                loadedImage.RemoveReference();
                loadedImage = null;
            }

            ApplyLoading();
        }

        public void DownloadImage(UnityEngine.Object target, string path, bool save = true, bool loadBackground = true, System.Action<SImageDownloadBehaviour> callback = null)
        {
            // A pending request for an older path is told it was cancelled before its callback is
            // replaced.
            if (this.callback != null)
                this.callback?.Invoke(null);
            this.path = path;
            var first = this.target == null;
            this.target = target;
            if (first)
                Awake(); // its placeholders come from the target, which an object added while active did not have in Awake
            this.save = save;
            this.callback = callback;


            // When inactive, the request waits for OnEnable; with loadBackground the manager
            // fetches it now without a callback, so the later StartDownload can be answered from
            // the cache at once.
            if (isActiveAndEnabled)
            {
                StartDownload();
            }
            else if(loadBackground)
            {
                SImageDownloadManager.main.DownloadImage(path, null, save);
            }
        }
    }
}
