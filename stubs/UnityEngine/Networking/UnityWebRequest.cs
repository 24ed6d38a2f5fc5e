// Stand-in for UnityEngine.Networking's web requests, on HttpClient (file:// read from disk); results show from the frame after the answer arrives.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        static readonly HttpClient s_Client = new HttpClient();
        UnityWebRequestAsyncOperation m_Operation;

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public bool isDone => result != Result.InProgress;
        /// <summary>
        /// Progress is only 0 before the answer is applied and 1 after, and downloadedBytes stays 0
        /// until then, unlike Unity, which reports both as the body arrives.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public long responseCode { get; private set; }
        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);
        public bool isHttpError => result == Result.ProtocolError;
        public bool isNetworkError => result == Result.ConnectionError;

        public UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            m_Operation = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                Result outcome;
                string message = null;
                byte[] data = null;
                long code = 0;
                try
                {
                    if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                    {
                        data = System.IO.File.ReadAllBytes(new Uri(url).LocalPath);
                        outcome = Result.Success;
                    }
                    else using (var response = await s_Client.GetAsync(url))
                    {
                        code = (long)response.StatusCode;
                        data = await response.Content.ReadAsByteArrayAsync();
                        outcome = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                        if (!response.IsSuccessStatusCode) message = $"HTTP/1.1 {code} {response.ReasonPhrase}";
                    }
                }
                catch (Exception e)
                {
                    outcome = Result.ConnectionError;
                    message = e.Message;
                }
                EngineHost.Later(() =>
                {
                    if (isDone) return;
                    responseCode = code;
                    error = message;
                    if (data != null) downloadHandler?.Receive(data);
                    result = outcome;
                    m_Operation.Done();
                });
            });
            return m_Operation;
        }

        /// <summary>Ends the request at once as failed; its answer, if one comes, is dropped.</summary>
        public void Abort()
        {
            if (isDone) return;
            error = "Request aborted";
            result = Result.ConnectionError;
            m_Operation?.Done();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }
        internal void Done()
        {
            isDone = true;
            progress = 1f;
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
        internal virtual void Receive(byte[] bytes) => data = bytes;
    }

    /// <summary>The image is not decoded: the texture is blank, at the size the PNG header gives (else 1×1).</summary>
    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override void Receive(byte[] bytes)
        {
            base.Receive(bytes);
            texture = new Texture2D(1, 1);
            texture.LoadImage(bytes);
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, new DownloadHandlerTexture());
    }
}
