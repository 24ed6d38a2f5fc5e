/*
 * Caches downloaded images in memory and on disk, keyed by url, and frees textures nobody uses.
 * The public DownloadImage finds or creates an SImageInfo entry, queues the caller's callback and
 * starts at most one coroutine per entry, reading the disk copy when one exists and the network
 * otherwise. The coroutine retries network and decode failures, saves the bytes, fills in the
 * entry and calls every queued callback once. Behaviours count their use through AddReference and
 * RemoveReference, and Update frees entries whose count has dropped to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;


namespace AlvoVel
{
    public class SImageDownloadManager : SingletonBehaviour<SImageDownloadManager>, ISingletonFindOpt, ISingletonCreateOpt
    {
        const string TAG = "SImageDownloadManager";

        [Tooltip("단일 이미지의 최대 용량입니다. 기본값은 16으로 16MB를 의미합니다.")]
        public int limitSingleCacheDataMB = 16;
        [Tooltip("네트워크, HTTP 오류로 이미지 읽기에 실패했을 경우 몇번이나 디시 시도할지를 나타냅니다.")]
        public int limitRetryCount = 3;
        [Tooltip("이미지가 8x8사이즈로 나와서 로드에 실패했을 경우 몇번이나 다시 시도할지를 나타냅니다.")]
        public int limitLoadRetryCount = 10;
        [Tooltip("사용되지 않는 이미지의 메모리 해제 시간으로 초를 의미합니다.")]
        public int destroyUnusedTime = 60;


        public bool useMemoryCache = true;
        Dictionary<string, SImageInfo> cacheDatabase = new Dictionary<string, SImageInfo>();
        /// <summary>
        /// The list holds every entry, including ones not in the dictionary when the memory cache
        /// is off, so Update can still free them.
        /// </summary>
        List<SImageInfo> cacheDatabaseList = new List<SImageInfo>();

        private string directoryPath = null;

        protected override void Awake()
        {
            base.Awake();
            directoryPath = Application.temporaryCachePath.FixEnd('/') + "cacheImages/";
            if (!Directory.Exists(directoryPath))
            {
                SLog.Info(TAG, $"Save cache folder {directoryPath}");
                Directory.CreateDirectory(directoryPath);
            }
        }

        bool referenceDirty = false;

        /// <summary>
        /// Runs only after a reference has dropped. A loaded entry with no references is freed when
        /// the memory cache is off or it has been unused for more than destroyUnusedTime seconds;
        /// otherwise the flag stays set to check again next frame. With 60 seconds, an image
        /// released at time 10 is freed on the first frame after time 70.
        /// </summary>
        private void Update()
        {
            if (referenceDirty)
            {
                referenceDirty = false;
                for (int i = 0; i < cacheDatabaseList.Count; i++)
                {
                    var image = cacheDatabaseList[i];
                    if (image.imageSize > 0 && image.Reference <= 0) // 로드완료 /  리퍼런스 없음
                    {
                        if (useMemoryCache == false || Time.time - image.time > destroyUnusedTime) // 메모리 캐시 비활성화 / 오래된 이미지
                        {
                            SLog.Debug(TAG, $"Destroy Unused Image {image.filePath}");
                            GameObject.Destroy(image.texture);
                            image.ClearLoad();

                            cacheDatabase.Remove(image.url);
                            // Stepping the index back keeps the next entry from being skipped
                            // after removal.
                            cacheDatabaseList.RemoveAt(i--);
                        }
                        else
                        {
                            referenceDirty = true;
                        }
                    }
                }
            }
        }

        public void DownloadImage(string url, Action<SImageInfo> callback = null, bool save = true, bool modifyCheck = false)
        {
            // With the memory cache off, every call makes a fresh entry, so equal urls are
            // downloaded separately.
            var image = useMemoryCache ? cacheDatabase.Get(url) : null;
            if (image == null)
            {
                image = new SImageInfo();
                image.manager = this;
                image.url = url;
                image.filePath = MakeFilePath(url);
                // Starts the entry as already old, so it can be freed as soon as it is loaded and
                // unreferenced.
                image.time = -destroyUnusedTime;
                cacheDatabaseList.Add(image);

                if(useMemoryCache)
                    cacheDatabase.Add(url, image);
            }

            // Failed entries have no texture and no coroutine, so asking again starts a new
            // attempt.
            if (!image.texture)
            {
                if (callback != null)
                    image.callbacks += callback;

                if (image.coroutine == null)
                {
                    if (File.Exists(image.filePath))
                    {
                        // A disk copy exists, so it is read through a file url and not saved
                        // again.
                        DownloadImage(image, "file://" + image.filePath, false);
                    }
                    else
                    {
                        DownloadImage(image, image.url, save);
                    }
                }
            }
            else
            {
                callback?.Invoke(image);
            }
        }

        void DownloadImage(SImageInfo image, string url, bool save)
        {
            SLog.Debug(TAG, $"DownloadImage.Load : {url}");
            IEnumerator ConvertToTexture(int tryCount)
            {
                yield return null; // image.coroutine is this one only once StartCoroutine has returned
                var currentCoroutine = image.coroutine;
                var www = UnityWebRequestTexture.GetTexture(url);
                var wwwRequest = www.SendWebRequest();
                // The loop ends on completion or on an error message.
                while (!www.isDone && www.error.IsEmpty())
                {
                    // A newer coroutine for this entry has replaced this one, so this request is
                    // dropped without calling back.
                    if (currentCoroutine != image.coroutine)
                    {
                        SLog.Warn(TAG, "DownloadImage.Abort : " + url);
                        www.Abort();
                        yield break;
                    }
                    yield return null;
                }

                if (www.isHttpError || www.isNetworkError)
                {
                    var errorVal = (HttpStatusCode)www.responseCode;
                    SLog.Error(TAG, "DownloadImage.Error : " + errorVal.ToString() + " / " + url);
                    switch (errorVal)
                    {
                        // A missing file is reported at once; other HTTP and network errors are
                        // retried.
                        case HttpStatusCode.NotFound:
                            CoroutineCallbackError(image, errorVal, www.error);
                            yield break;
                    }

                    // Retries nest: with limitRetryCount 3, tries 0 to 3 are made, four requests
                    // in all, before the error is reported.
                    if (tryCount < limitRetryCount)
                    {
                        yield return ConvertToTexture(tryCount + 1);
                    }
                    else
                    {
                        CoroutineCallbackError(image, errorVal, www.error);
                    }
                    yield break;
                }

                Texture2D texture = DownloadHandlerTexture.GetContent(www);
                image.fileSize = (int)www.downloadedBytes;

                // An 8x8 result is treated as a failed decode and is read again, one frame apart,
                // up to limitLoadRetryCount times.
                if (texture.width == 8 && texture.height == 8)
                {
                    var isLoadSuccess = false;
                    for (int i = 0, maxRetry = limitLoadRetryCount; i < maxRetry; i++)
                    {
                        yield return null;
                        SLog.Warn(TAG, "DownloadImage.LoadFailed : " + url);
                        GameObject.DestroyImmediate(texture);

                        // With 10 tries, i of 0 to 5 reads the handler's texture again and i of 6
                        // to 9 decodes the raw bytes with LoadImage.
                        if (i > limitLoadRetryCount / 2)
                        {
                            // 더이상 받아오지 못한다면 수동으로 불러와본다.
                            texture = new Texture2D(2, 2);
                            texture.LoadImage(www.downloadHandler.data);
                            texture.Apply();
                        }
                        else
                        {
                            texture = DownloadHandlerTexture.GetContent(www);
                        }

                        if (texture.width != 8 || texture.height != 8)
                        {
                            isLoadSuccess = true;
                            break;
                        }
                    }

                    // Every try still gave 8x8, so the entry is marked failed.
                    if (!isLoadSuccess)
                    {
                        GameObject.DestroyImmediate(texture);
                        texture = null;
                    }
                }

                if (texture != null)
                {
                    if(save)
                        SaveCache(image, www.downloadHandler.data);
                    image.time = Time.time;
                    image.texture = texture;
                    image.error = null;
                    image.imageSize = image.texture.width * image.texture.height;
                }
                else
                {
                    // A failed entry keeps imageSize 0, so Update never frees it.
                    image.time = float.MinValue;
                    image.texture = null;
                    image.error = "Failed load image";
                }

                // Cleared before the callbacks, so a callback that asks for the same url again
                // starts a new download.
                image.coroutine = null;
                image.callbacks?.Invoke(image);
                image.callbacks = null;

                texture = null;
                
            }
            
            image.coroutine = StartCoroutine(ConvertToTexture(0));
        }

        void SaveCache(SImageInfo image, byte[] data)
        {
            // With 16, data above 16,777,216 bytes is not written to disk; the image is still kept
            // in memory.
            if (data.Length > limitSingleCacheDataMB * 1024*1024)
                return;

            try
            {
                image.fileSize = data.Length;
                // The folder is checked again because it may have been removed after Awake.
                var path = Application.temporaryCachePath.FixEnd('/') + "cacheImages/";
                if (!Directory.Exists(path))
                {
                    SLog.Info(TAG, $"Save cache folder {path}");
                    Directory.CreateDirectory(path);
                }
                File.WriteAllBytes(image.filePath, data);
                SLog.Debug(TAG, $"DownloadImage.SaveCache : {image.filePath}");
            }
            catch (Exception e)
            {
                SLog.Error(TAG, $"Failed save cache. from '{image.url}' to {image.filePath}({data.Length:d0} bytes)");
                SLog.Exception(TAG, e);
                // Zero marks that no disk copy was written.
                image.fileSize = 0;
            }
        }

        void CoroutineCallbackError(SImageInfo image, HttpStatusCode statusCode, string error)
        {
            // The error reads like "(404:NotFound)" followed by the request's error text.
            image.error = $"({(int)statusCode}:{statusCode.ToString()}){error}";
            image.coroutine = null;
            image.callbacks?.Invoke(image);
            image.callbacks = null;
        }

        string MakeFilePath(string url)
        {
            // The cache file name is derived from the whole url, so a later run finds the same
            // file for the same url.
            return directoryPath + SimpleEncryption.Sha256(url);
        }

        /// <summary>
        /// One cache entry per url. Reference counts the behaviours showing the texture, and time
        /// records the last load or reference change, which Update compares against
        /// destroyUnusedTime.
        /// </summary>
        public class SImageInfo
        {
            public SImageDownloadManager manager;
            public string url;
            public string filePath;
            public int fileSize;
            public int imageSize;
            public float time;
            public Texture2D texture;
            public string error;

            public Coroutine coroutine;
            public int Reference
            {
                get;
                set;
            }

            public Action<SImageInfo> callbacks;

            /// <summary>
            /// Keeps url and filePath, clearing only the loaded data and counters.
            /// </summary>
            public void ClearLoad()
            {
                this.fileSize = 0;
                this.imageSize = 0;
                this.time = 0;
                this.texture = null;
                this.error = null;
                this.coroutine = null;
                this.callbacks = null;
                this.Reference = 0;
            }

            public void AddReference()
            {
                Reference++;
                time = Time.time;
            }

            public void RemoveReference()
            {
                Reference--;
                time = Time.time;

                if (Reference <= 0)
                {
                    // Only flags the manager; the texture is freed in a later Update once it is
                    // old enough.
                    manager.referenceDirty = true;
                }
            }
        }


    }

}
