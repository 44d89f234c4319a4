using Morph.CSContracts.Util;
using System;
using System.Linq;

namespace Morph.DataDrivers.SharePoint.SharePointHelpers
{
    /// <summary>
    /// Provides static methods for constructing and normalizing SharePoint site and subsite URLs.
    /// </summary>
    /// <remarks>This helper class simplifies working with SharePoint URLs by offering normalization and
    /// concatenation utilities commonly needed when integrating with SharePoint APIs. All methods are thread-safe and
    /// can be used without instantiating the class.</remarks>
    public static partial class SharePointUriHelper
    {
        private static string Normalize(string siteUrl)
        {
            return new Uri(siteUrl).
                GetComponents(
                UriComponents.Scheme |
                UriComponents.UserInfo |
                UriComponents.Host |
                UriComponents.Port |
                UriComponents.Path,
                UriFormat.Unescaped);
        }

        /// <summary>
        /// Creates the absolute URL for a subsite by combining the specified site URL with a subsite path.
        /// </summary>
        /// <param name="siteUrl">The base URL of the SharePoint site to which the subsite path will be appended.</param>
        /// <param name="subSitePath">The relative path of the subsite to add to the base site URL. The path may start with a forward slash ('/').</param>
        /// <returns>A string containing the absolute URL of the subsite, constructed from the base site URL and subsite path.</returns>
        public static string CreateSubSiteUrl(string siteUrl, string subSitePath)
        {
            siteUrl = Normalize(siteUrl);
            siteUrl = siteUrl.AppendIfNotEndsWith("/");

            subSitePath = subSitePath.RemoveIfStartsWith("/");

            return $"{siteUrl}{subSitePath}";
        }

        /// <summary>
        /// Replaces the separators in the given value.
        /// </summary>
        internal static string? NormalizeSeparators(string? value)
        {
            // A null value passes through as null.
            return value?.Replace(StringResolver.Lookup(-1523336489), StringResolver.Lookup(-1523380998));
        }

        /// <summary>
        /// Combines a base URL with a relative URL.
        /// </summary>
        internal static string CombineUrl(string baseUrl, string relativeUrl)
        {
            // Relative resolution follows Uri rules: a base without a trailing slash loses its
            // last segment, and a relative part starting with "/" replaces the whole path.
            return new Uri(new Uri(baseUrl), relativeUrl).ToString();
        }

        /// <summary>
        /// Combines a base URL with a relative URL and returns the absolute URI.
        /// </summary>
        internal static string CombineAbsoluteUrl(string baseUrl, string relativeUrl)
        {
            // AbsoluteUri keeps escaping, whereas ToString above returns the unescaped form.
            return new Uri(new Uri(baseUrl), relativeUrl).AbsoluteUri;
        }

        /// <summary>
        /// Builds the relative address of a library, optionally followed by a path inside it.
        /// </summary>
        internal static string CreateLibraryPath(string libraryName, string? path)
        {
            var libraryPath = StringResolver.Lookup(-1523450462) + NormalizeSeparators(libraryName) + StringResolver.Lookup(-1523333419);
            // An empty or null path returns the library address alone, with no trailing slash.
            if (string.IsNullOrEmpty(path))
                return libraryPath;

            return libraryPath + "/" + path.RemoveIfStartsWith("/");
        }
    }
}
