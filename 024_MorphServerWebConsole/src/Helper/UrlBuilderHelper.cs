using System;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace Morph.Server.WebConsole.Helper
{
    /// <summary>
    /// Builds the links the API answers with (Location headers, task links): paths joined from their
    /// segments, and absolute URIs on the address the client used, as UriRouteBuilder builds them.
    /// </summary>
    public static class UrlBuilderHelper
    {
        /// <summary>
        /// Scheme, host and port of the current request, then the path (a missing leading slash is
        /// added).
        /// </summary>
        public static Uri BuildAbsoluteUri(HttpRequest request, string relativePath)
        {
            var sb = new StringBuilder();
            sb.Append(request.Scheme);
            sb.Append("://");
            sb.Append(request.Host.Host);
            if (request.Host.Port.HasValue)
            {
                sb.Append(":");
                sb.Append(request.Host.Port.Value);
            }

            var path = relativePath ?? "";
            if (!path.StartsWith("/"))
            {
                sb.Append("/");
            }

            sb.Append(path);
            return new Uri(sb.ToString());
        }

        /// <summary>
        /// Joins the parts with single slashes, each segment escaped (the callers decode the result
        /// for their log texts); the result starts with a slash when the first part does.
        /// </summary>
        public static string JoinUrl(params string[] parts)
        {
            var segments = parts
                .Where(part => !string.IsNullOrEmpty(part))
                .SelectMany(part => part.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(Uri.EscapeDataString);
            var joined = string.Join("/", segments);
            return parts.Length > 0 && parts[0] != null && parts[0].StartsWith("/") ? "/" + joined : joined;
        }

        /// <summary>
        /// A folder path as an absolute one: it starts and ends with a slash ("/" for none), so that a
        /// file name can be appended to it.
        /// </summary>
        public static string MakeAbsolut(string path)
        {
            var trimmed = (path ?? "").Replace('\\', '/').Trim('/');
            return trimmed.Length == 0 ? "/" : "/" + trimmed + "/";
        }
    }
}
