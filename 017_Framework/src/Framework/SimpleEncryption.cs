using System.Security.Cryptography;
using System.Text;

namespace AlvoVel
{
    /// <summary>Hashes for names made from text (e.g. a cache file's name from its URL).</summary>
    public static class SimpleEncryption
    {
        /// <summary>The SHA-256 of the text's UTF-8 bytes, as lower-case hex.</summary>
        public static string Sha256(string text)
        {
            using (var sha = SHA256.Create())
            {
                var sb = new StringBuilder(64);
                foreach (var b in sha.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
