/*
 * Gives each API controller its path, its storage key and a set of HTTP helpers that all pass
 * through the untyped SendAsync. The constructor reads the path from the subclass's [Controller]
 * name, and every helper builds its URI from that path plus escaped segments. The untyped
 * SendAsync checks sign-in for "Auth" calls and then hands the request to the app's client. The
 * typed SendAsync wraps that call and maps the reply's result to T. The cache hooks and
 * UpdateAsync do nothing here, so subclasses override only what they keep.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using LitJson;
using MINEZA.Utils;

namespace MINEZA
{
    /// <summary>
    /// 컨트롤러 이름 / A controller's name: the first segment of its API paths.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ControllerAttribute : Attribute
    {
        public string Name { get; }

        public ControllerAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// 컨트롤러 기반 / A part of the API, owned by an RApp: its cache hooks, its refresh, and the HTTP calls it makes.
    /// The "Auth" calls need a signed-in user: without one they answer Unauthorized and send nothing.
    /// </summary>
    public abstract class BaseController : IDisposable
    {
        protected readonly RApp _app;

        [JsonIgnore]
        public RApp App => _app;

        public bool IsDisposed { get; private set; }

        /// <summary>The controller's path, the name in its [Controller].</summary>
        protected string API_URI { get; }

        /// <summary>Where the controller keeps its cache: per app storage key.</summary>
        protected string StoreKEY => _app.Key + "." + API_URI;

        protected BaseController(RApp app)
        {
            _app = app;
            // GetType() is the concrete subclass, so RDocumentController's [Controller("Doc")]
            // gives "Doc"; a subclass without the attribute uses its own type name.
            API_URI = GetType().GetCustomAttribute<ControllerAttribute>()?.Name ?? GetType().Name;
        }

        public virtual void SaveCache() { }
        public virtual void LoadCache() { }
        public virtual void ClearCache() { }

        /// <summary>Refreshes what the controller keeps from the server; nothing by default.</summary>
        public virtual Task<MinezaResponse> UpdateAsync(bool force = false) => Task.FromResult(MinezaResponsePool.Ok);

        public virtual void Dispose()
        {
            IsDisposed = true;
        }

        /// <summary>
        /// Uri.EscapeDataString also escapes "/", so one argument stays one path segment or query
        /// value: "a/b c" becomes "a%2Fb%20c". Null becomes an empty segment instead of throwing.
        /// </summary>
        protected static string Escape(string segment) => Uri.EscapeDataString(segment ?? "");

        protected Task<MinezaResponse> GetAsync(string uri) => SendAsync(HttpMethod.Get, uri, null, false);
        protected Task<MinezaResponse> GetAuthAsync(string uri) => SendAsync(HttpMethod.Get, uri, null, true);
        protected Task<MinezaResponse> PostAsync(string uri, FormPostContent content) => SendAsync(HttpMethod.Post, uri, content, false);
        protected Task<MinezaResponse> PostAuthAsync(string uri, FormPostContent content) => SendAsync(HttpMethod.Post, uri, content, true);
        protected Task<MinezaResponse> PutAsync(string uri, FormPostContent content) => SendAsync(HttpMethod.Put, uri, content, false);
        protected Task<MinezaResponse> PutAuthAsync(string uri, FormPostContent content) => SendAsync(HttpMethod.Put, uri, content, true);
        protected Task<MinezaResponse> PatchAsync(string uri, FormPostContent content = null) => SendAsync(new HttpMethod("PATCH"), uri, content, false);
        /// <summary>
        /// Content defaults to null, so a PATCH can go with no body, as the property controller's
        /// Increase sends it.
        /// </summary>
        protected Task<MinezaResponse> PatchAuthAsync(string uri, FormPostContent content = null) => SendAsync(new HttpMethod("PATCH"), uri, content, true);
        protected Task<MinezaResponse> DeleteAuthAsync(string uri) => SendAsync(HttpMethod.Delete, uri, null, true);

        protected Task<MinezaResponse<T>> GetAsync<T>(string uri) => SendAsync<T>(HttpMethod.Get, uri, null, false);
        protected Task<MinezaResponse<T>> GetAuthAsync<T>(string uri) => SendAsync<T>(HttpMethod.Get, uri, null, true);
        protected Task<MinezaResponse<T>> PostAsync<T>(string uri, FormPostContent content) => SendAsync<T>(HttpMethod.Post, uri, content, false);
        protected Task<MinezaResponse<T>> PostAuthAsync<T>(string uri, FormPostContent content) => SendAsync<T>(HttpMethod.Post, uri, content, true);
        protected Task<MinezaResponse<T>> PatchAuthAsync<T>(string uri, FormPostContent content = null) => SendAsync<T>(new HttpMethod("PATCH"), uri, content, true);

        protected Task<MinezaResponse> SendAsync(HttpMethod method, string uri, FormPostContent content, bool auth)
        {
            // The check runs before anything is sent, so an Auth call while signed out makes no
            // request and completes at once with Unauthorized.
            if (auth && !_app.IsAuthenticated)
                return Task.FromResult(MinezaResponsePool.Take(ResultStatus.Unauthorized, "Not signed in"));
            return _app.Client.SendAsync(method, uri, content);
        }

        /// <summary>
        /// The call, with its result mapped to T.
        /// </summary>
        protected async Task<MinezaResponse<T>> SendAsync<T>(HttpMethod method, string uri, FormPostContent content, bool auth)
        {
            // The typed reply copies the status, the message and both raw parts, so the untyped
            // one is disposed only after that copy.
            var response = await SendAsync(method, uri, content, auth);
            var typed = MinezaResponsePool<T>.Take(response.Status, response.Message, response.RawData, response.RawResult);
            response.Dispose();
            // A failed call, or one with no result, skips mapping and keeps the server's status
            // and message.
            if (typed && typed.RawResult != null)
            {
                try
                {
                    typed.Result = JsonMapper.ToObject<T>(new JsonDataReader(typed.RawResult));
                }
                catch (Exception e)
                {
                    // A result that does not fit T is reported as NetworkError with the mapper's
                    // message, so callers get one failure path for bad data and bad transport.
                    typed.Status = ResultStatus.NetworkError;
                    typed.Message = e.Message;
                }
            }
            return typed;
        }
    }
}
