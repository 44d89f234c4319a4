using System.Linq;

namespace Morph.Server.Sdk.ModelExtensions
{
    public static class HttpHeaderSanitizer
    {
        /// <summary>
        /// Drops what can't stand in a header value (or in its quoted string) without encoding: control and
        /// non-ASCII characters, quotes and backslashes.
        /// </summary>
        public static string SanitizeWithoutEncoding(string value)
        {
            return new string(value.Where(c => c >= ' ' && c < '\x7f' && c != '"' && c != '\\').ToArray());
        }
    }
}
