/*
 * Parses a page address string into Scheme, Host, Path and a query dictionary using regular
 * expressions. MakePath then rebuilds every derived string from those four parts. The one-argument
 * constructor accepts absolute or root-relative input. The two-argument constructor resolves a
 * relative string against a base, taking the scheme and host from it. The path may come from the
 * base as well. ToChangePath and ToChangeQuery copy parts into an empty instance and call MakePath
 * themselves. Any code that sets the parts must call MakePath afterwards, or the derived strings
 * stay stale.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;
using Debug = SLog;

namespace Seltevel
{
    /// <summary>
    /// 
    /// 
    ///   var test = new PageUri(CWC.MODAL_ADDRESS_CHAT + "?kind=results&keyword=emoji&match=TOPIC");
    ///   var urlKind = test.QueryDict["kind"]; 
    ///   
    /// 
    /// </summary>
    public class PageUri
    {
        const string TAG = nameof(PageUri);
        /// <summary>
        /// Backing store for QueryDict. It is cleared and refilled whenever SetupQuery runs on this
        /// instance.
        /// </summary>
        private Dictionary<string, string> dict;

        /// <summary>
        /// 생성에 사용한 원본 문자열
        /// </summary>
        #region OriginalUriString
        public string OriginalUriString { get; private set; }
        #endregion

        /// <summary>
        /// 절대경로
        /// </summary>
        #region AbsoluteUri
        public string AbsoluteUri { get; private set; }
        #endregion

        #region AbsoluteUrl
        /// <summary>
        /// 절대 경로 => 쿼리스트링 포함 안됨.
        /// </summary>
        public string AbsoluteUrl { get; private set; }
        #endregion

        #region HostUrl
        /// <summary>
        /// 프로토콜://내부 아이피 주소 => 사이트 주소
        /// </summary>
        public string HostUrl { get; private set; }
        #endregion

        /// <summary>
        /// 상대경로 (Path + 질의문자열) => 서버주소 제외.
        /// </summary>
        #region RelativeUri
        public string RelativeUri { get; private set; }
        #endregion

        /// <summary>
        /// 쿼리에 사용하는 제외된 호스트주소와 path 정보를 생성합니다.
        /// </summary>
        public string QueryUri { get; private set; }

        // /p/chat
        public string Path { get; private set; }
        // http
        public string Scheme { get; private set; }
        public string Host { get; private set; }

        /// <summary>
        /// Stays null when no non-blank query was parsed, which is why HasQueryKey checks HasQuery
        /// first.
        /// </summary>
        public ReadOnlyDictionary<string, string> QueryDict { get; private set; }
        public bool HasQuery { get; private set; }

        static Regex URI_PARSER = new Regex(@"^(?:([a-zA-Z]+):\/\/?([^\/\s]+)?)?(\/(?:[^?\r\n]+)?)\??(.+)?$");              // 프로토콜://엔줄어가넌트:포트 패스/페이지?쿼리스트링
        /// <summary>
        /// An optional leading '/', a path of at least one character without '?', then an optional
        /// query after '?'.
        /// </summary>
        static Regex URI_RELATIVE_PARSER = new Regex(@"^\/?([^?\r\n]+)\??([^\r\n]+)?$");
        /// <summary>
        /// Same as URI_PARSER, except that the scheme and host part is required. A match therefore
        /// means the string is absolute.
        /// </summary>
        static Regex URI_ABSOLUTE_PARSER = new Regex(@"^(?:([a-zA-Z]+):\/\/?([^\/\s]+)?)(\/(?:[^?\r\n]+)?)\??(.+)?$");
        /// <summary>
        /// Each match is one key with an optional '=' value that ends at '&amp;' or whitespace.
        /// "a=1&amp;b" yields a→"1" and b→"".
        /// </summary>
        static Regex QUERY_PARSER = new Regex(@"\??[ \t]*([^&=\s]+)(?:\s*)?=?\s*([^&\s]*)[ \t]*");


        /// <summary>
        /// 문자열로부터 PageUri 를 생성합니다.
        /// </summary>
        /// <param name="uriString"></param>
        public PageUri(string uriString)
        {
            OriginalUriString = uriString;
            Match? match = URI_PARSER.Match(uriString);
            // Input with no path starting with '/' does not match and throws.
            if (!match.Success)
            {
                throw new InvalidOperationException($"Can't parse uri '{uriString}'");
            }
            SetupDefault(match);
            MakePath();
        }

        /// <summary>
        /// 기존 PageUri 과 문자열을 가지고 PageUri 를 생성합니다.
        /// </summary>
        /// <param name="base"></param>
        /// <param name="uriString"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public PageUri(PageUri @base, string uriString)
        {
            // Blank input throws ArgumentNullException, not ArgumentException.
            if (uriString.IsNullOrWhiteSpace()) throw new ArgumentNullException();
            OriginalUriString = uriString;

            // An absolute string ignores the base completely.
            Match? match = URI_ABSOLUTE_PARSER.Match(uriString);
            if(match.Success)
            {
                SetupDefault(match);
            }
            else
            {
                // With a null base, the scheme and host stay null.
                Scheme = @base?.Scheme;
                Host = @base?.Host;

                // A root-relative path replaces the base path. The optional scheme part of
                // URI_PARSER is simply empty here.
                if (uriString[0] == '/')
                {
                    match = URI_PARSER.Match(uriString);
                    if (match.Success)
                    {
                        SetupRelative(match);
                    }
                    else throw new ArgumentException($"Can't parse uri string from '{uriString}'");

                }
                else if (uriString[0] == '?')
                {
                    // A query-only string keeps the base path and replaces the base query
                    // entirely; base keys are not merged.
                    Path = @base?.Path;
                    SetupQuery(uriString.Substring(1));
                }
                else
                {
                    match = URI_RELATIVE_PARSER.Match(uriString);
                    if (match.Success)
                    {
                        // Group 1 needs at least one character, so p can only count as blank when
                        // it is all whitespace.
                        var p = match.Groups[1].Value;
                        if (!p.IsNullOrWhiteSpace())
                        {
                            if (@base != null)
                            {
                                // The segment is added after the base path (via FixEnd('/'))
                                // instead of replacing the base path.
                                Path = @base.Path.FixEnd('/') + p;
                            }
                            else
                            {
                                Path = p.FixStart('/');
                            }
                        }
                        else
                        {
                            // Whitespace-only paths fall back to the base path, or to "/" when
                            // there is no base.
                            if (@base != null)
                            {
                                Path = @base.Path;
                            }
                            else
                            {
                                Path = "/";
                            }
                        }
                        SetupQuery(match.Groups[2].Value);
                    }
                    else throw new ArgumentException($"Can't parse uri string from '{uriString}'");
                }
            }
            MakePath();
        }

        private PageUri() { }

        /// <summary>
        /// 프로토콜://엔줄어가넌트:포트/패스/?쿼리스트링  ->[1]프로토콜 [2]접속포인트 [3]/경로 [4]쿼리스트링
        /// </summary>
        /// <param name="match"></param>
        private void SetupDefault(Match match)
        {
            // Group 1 is the scheme and group 2 the host with any port; SetupRelative reads groups
            // 3 and 4.
            Scheme = match.Groups[1].Value;
            Host = match.Groups[2].Value;
            SetupRelative(match);
        }

        private void SetupRelative(Match match)
        {
            Path = match.Groups[3].Value;
            var q = match.Groups[4].Value;
            // A missing or blank query group leaves QueryDict and HasQuery as they were.
            if (!string.IsNullOrWhiteSpace(q)) SetupQuery(q);
        }

        private void SetupQuery(string query)
        {
            // The early return on blank input leaves QueryDict null and HasQuery false on a fresh
            // instance.
            if (query.IsNullOrWhiteSpace()) return;
            if (dict == null)
            {
                dict = new Dictionary<string, string>();

            }
            else
            {
                dict.Clear();
            }
            // The read-only wrapper is created before filling, so it shows the entries added
            // below.
            QueryDict = new ReadOnlyDictionary<string, string>(dict);
            var matches = QUERY_PARSER.Matches(query);
            foreach (Match? m in matches)
            {
                // A key that appears twice makes Add throw. Values are unescaped here, but keys
                // are kept exactly as written.
                dict.Add(m.Groups[1].Value, Uri.UnescapeDataString(m.Groups[2].Value));
            }
            HasQuery = dict.Count > 0;
        }

        private void MakePath()
        {
            var sb = new StringBuilder();

            QueryUri = null;
            if (HasQuery)
            {
                sb.Append("?");
                foreach (var q in QueryDict)
                {
                    // The builder already holds "?", so a length above 1 means at least one pair
                    // was written and a separator is needed.
                    if (sb.Length > 1)
                    {
                        sb.Append('&');
                    }
                    sb.Append(Uri.EscapeDataString(q.Key));
                    // A key with a blank value is written without '=', so "b" stays "b" rather
                    // than becoming "b=".
                    if (!q.Value.IsNullOrWhiteSpace())
                    {
                        sb.Append('=');
                        sb.Append(Uri.EscapeDataString(q.Value));
                    }
                }

                QueryUri = sb.ToStringAndClear();
            }

            // A path without a leading '/' gets one. An empty path produces just "/", and then the
            // query is left out of RelativeUri and AbsoluteUri.
            if (!Path.IsNullOrWhiteSpace())
            {
                if (this.Path[0] != '/') sb.Append('/');
                sb.Append(Path);
                if (QueryUri != null)
                {
                    sb.Append(QueryUri);
                }
            }
            else
            {
                sb.Append("/");
            }

            RelativeUri = sb.ToStringAndClear();
            sb.Append(Scheme).Append("://").Append(Host);
            HostUrl = sb.ToStringAndClear();
            sb.Append(HostUrl).Append(RelativeUri);
            AbsoluteUri = sb.ToStringAndClear();
            // AbsoluteUrl uses Path exactly as stored: it carries no query and gets no added
            // leading '/'.
            sb.Append(HostUrl).Append(Path);
            AbsoluteUrl = sb.ToStringAndClear();
        }

        /// <summary>
        /// 새로운 PageUri 를 만들면서 Path 를 변경합니다.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public PageUri ToChangePath(string path)
        {
            // The new instance shares this instance's QueryDict object rather than a copy.
            PageUri uri = new PageUri()
            {
                Path = path,
                Scheme = this.Scheme,
                Host = this.Host,
                QueryDict = this.QueryDict,
                HasQuery = this.HasQuery
            };
            uri.MakePath();
            return uri;
        }

        /// <summary>
        /// 새로운 PageUri 를 만들면서 QueryDict 를 변경합니다.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public PageUri ToChangeQuery(string key, string value)
        {
            // The entries are copied so this instance keeps its query. An existing key is
            // overwritten instead of added twice.
            Dictionary<string, string> query = (QueryDict != null) ? new Dictionary<string, string>(QueryDict) : new Dictionary<string, string>();
            query[key] = value;

            PageUri uri = new PageUri()
            {
                Path = this.Path,
                Scheme = this.Scheme,
                Host = this.Host,
                HasQuery = true,
                QueryDict = new ReadOnlyDictionary<string, string>(query)
            };
            uri.MakePath();
            return uri;
        }

        /// <summary>
        /// 쿼리문자열 안에 해당키가 존재하는지 여부을 반환합니다.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool HasQueryKey(string key)
        {
            // This guard avoids reading QueryDict when it may be null.
            if (!HasQuery) return false;
            return QueryDict.ContainsKey(key);
        }
    }
}
