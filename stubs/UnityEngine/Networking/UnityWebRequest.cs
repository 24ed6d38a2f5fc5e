// Stand-in for UnityEngine.Networking's web requests, on HttpClient; results show from the frame after the answer arrives.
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
        public float downloadProgress => isDone ? 1f : 0f;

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
                try
                {
                    using (var response = await s_Client.GetAsync(url))
                    {
                        var code = (long)response.StatusCode;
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
                    error = message;
                    if (data != null) downloadHandler?.Receive(data);
                    result = outcome;
                    m_Operation.Done();
                });
            });
            return m_Operation;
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
            bool png = bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
            texture = png ? new Texture2D(BigEndian(bytes, 16), BigEndian(bytes, 20)) : new Texture2D(1, 1);
        }

        static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, new DownloadHandlerTexture());
    }
}
