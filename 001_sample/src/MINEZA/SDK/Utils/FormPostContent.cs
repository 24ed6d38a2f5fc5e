using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MINEZA.Utils
{
    /// <summary>
    /// 요청 본문 / A request's form fields, pooled. Sent url-encoded, or as multipart when a file (IWritableContent) is among them.
    /// </summary>
    public class FormPostContent
    {
        static readonly Stack<FormPostContent> s_Pool = new Stack<FormPostContent>();

        readonly List<KeyValuePair<string, object>> m_Fields = new List<KeyValuePair<string, object>>();

        public static FormPostContent Take()
        {
            lock (s_Pool)
                return s_Pool.Count > 0 ? s_Pool.Pop() : new FormPostContent();
        }

        public void Add(string key, object value)
        {
            m_Fields.Add(new KeyValuePair<string, object>(key, value));
        }

        /// <summary>
        /// A value as the server reads it: invariant numbers that round-trip, enums as numbers, dates to the second
        /// (UTC ones, and local ones turned to UTC, with a Z).
        /// </summary>
        public static string Format(object value)
        {
            switch (value)
            {
                case null: return "";
                case DateTime date:
                    if (date.Kind == DateTimeKind.Local) date = date.ToUniversalTime();
                    return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + (date.Kind == DateTimeKind.Utc ? "Z" : "");
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case Enum e: return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        /// <summary>
        /// The request body; the fields are then cleared and this content goes back to the pool.
        /// </summary>
        internal HttpContent ToHttpContent()
        {
            HttpContent content;
            if (m_Fields.Any(f => f.Value is IWritableContent))
            {
                var multipart = new MultipartFormDataContent();
                foreach (var field in m_Fields)
                {
                    if (field.Value is IWritableContent file)
                    {
                        var part = new ByteArrayContent(file.GetBytes());
                        part.Headers.ContentType = new MediaTypeHeaderValue(file.MimeType);
                        multipart.Add(part, field.Key, file.FileName);
                    }
                    else
                    {
                        multipart.Add(new StringContent(Format(field.Value)), field.Key);
                    }
                }
                content = multipart;
            }
            else
            {
                content = new FormUrlEncodedContent(m_Fields.Select(f => new KeyValuePair<string, string>(f.Key, Format(f.Value))));
            }

            m_Fields.Clear();
            lock (s_Pool)
                s_Pool.Push(this);
            return content;
        }
    }
}
