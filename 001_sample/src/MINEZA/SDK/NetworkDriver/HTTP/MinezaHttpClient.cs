/*
 * Sends the SDK's HTTP requests through one HttpClient whose handler shares m_Cookies, so the
 * session lives in those cookies. SaveCookie writes the persistent cookies to Configs under the
 * store key, and LoadCookie reads them back into an empty container; CopyCookiesTo seeds another
 * client. SendAsync turns every reply or exception into a pooled MinezaResponse and prefers the
 * body's own status over the HTTP code.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using LitJson;
using MINEZA.Utils;

namespace MINEZA.NetworkDriver.HTTP
{
    /// <summary>
    /// HTTP 드라이버 / The SDK's HTTP driver: one HttpClient an app, whose cookies are the session.
    /// The persistent cookies are kept per storage key in Configs. A reply is {"status", "message", "result"}.
    /// </summary>
    public class MinezaHttpClient : IDisposable
    {
        readonly CookieContainer m_Cookies = new CookieContainer();
        readonly HttpClient m_Http;
        readonly string m_StoreKey;

        public Uri Host { get; }

        public MinezaHttpClient(Uri host, string storeKey)
        {
            Host = host;
            m_StoreKey = storeKey;
            m_Http = new HttpClient(new HttpClientHandler { CookieContainer = m_Cookies, UseCookies = true }) { Timeout = TimeSpan.FromSeconds(30) };
        }

        /// <summary>
        /// Keeps the persistent cookies (those with an expiry) for the next start.
        /// </summary>
        public void SaveCookie()
        {
            // Cookies whose Expires is still DateTime.MinValue end with the session, and expired
            // ones are dropped. Each cookie kept becomes one line: name, value, path and a
            // round-trip UTC expiry, separated by tabs.
            var kept = m_Cookies.GetCookies(Host).Cast<Cookie>()
                .Where(c => c.Expires != DateTime.MinValue && !c.Expired)
                .Select(c => $"{c.Name}\t{c.Value}\t{c.Path}\t{c.Expires.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)}");
            Configs.SetString(m_StoreKey, string.Join("\n", kept));
        }

        /// <summary>
        /// Takes the kept cookies back, unless this client already has a session (a clone's).
        /// </summary>
        public void LoadCookie()
        {
            // A container that already has cookies, such as one filled by CopyCookiesTo, keeps
            // them and ignores storage.
            if (m_Cookies.Count > 0) return;
            foreach (var line in Configs.GetString(m_StoreKey).Split('\n'))
            {
                var f = line.Split('\t');
                // Lines without exactly four tab-separated fields are skipped; RoundtripKind reads
                // the stored expiry back as UTC.
                if (f.Length == 4)
                    m_Cookies.Add(Host, new Cookie(f[0], f[1], f[2]) { Expires = DateTime.Parse(f[3], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) });
            }
        }

        public void CopyCookiesTo(MinezaHttpClient other)
        {
            foreach (Cookie c in m_Cookies.GetCookies(Host))
                other.m_Cookies.Add(Host, new Cookie(c.Name, c.Value, c.Path) { Expires = c.Expires });
        }

        public async Task<MinezaResponse> SendAsync(HttpMethod method, string uri, FormPostContent content)
        {
            try
            {
                using (var request = new HttpRequestMessage(method, new Uri(Host, uri)) { Content = content?.ToHttpContent() })
                using (var response = await m_Http.SendAsync(request))
                {
                    var text = await response.Content.ReadAsStringAsync();
                    var raw = text.StartsWith("{") ? JsonMapper.ToObject(text) : null;
                    // A JSON body whose "status" parses as a ResultStatus wins over the HTTP code,
                    // and its "result" becomes RawResult. Enum.TryParse also accepts numbers, so
                    // "2" reads as Unauthorized.
                    if (raw != null && raw.TryGetString("status", out var name) && Enum.TryParse(name, out ResultStatus status))
                        return MinezaResponsePool.Take(status, raw.GetString("message"), raw, raw.GetJson("result"));
                    return MinezaResponsePool.Take(StatusOf(response.StatusCode), response.ReasonPhrase, raw);
                }
            }
            catch (Exception e)
            {
                // A timeout after 30 seconds, a connection failure or JSON that cannot be parsed
                // ends here as NetworkError.
                return MinezaResponsePool.Take(ResultStatus.NetworkError, e.Message);
            }
        }

        static ResultStatus StatusOf(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.BadRequest: return ResultStatus.BadRequest;
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden: return ResultStatus.Unauthorized;
                case HttpStatusCode.NotFound: return ResultStatus.NotFound;
                // HTTP 200 falls here too, so a reply without a readable status field counts as
                // NetworkError.
                default: return ResultStatus.NetworkError;
            }
        }

        public void Dispose() => m_Http.Dispose();
    }
}
