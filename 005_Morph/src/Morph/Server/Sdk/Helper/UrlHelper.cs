using System;
using System.Linq;

namespace Morph.Server.Sdk.Helper
{
    public static class UrlHelper
    {
        /// <summary>
        /// Joins url parts with '/'. Each part may hold a path ("a/b\c.txt"): its segments are escaped one by one,
        /// empty segments are dropped, and backslashes count as separators.
        /// </summary>
        public static string JoinUrl(params string[] urlParts)
        {
            if (urlParts == null)
            {
                throw new ArgumentNullException(nameof(urlParts));
            }
            var segments = urlParts
                .Where(part => !string.IsNullOrEmpty(part))
                .SelectMany(part => part.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(Uri.EscapeDataString);
            return string.Join("/", segments);
        }
    }
}
