using Morph.CSContracts.Util;

namespace Morph.DataDrivers.SharePoint.SharePointHelpers
{
    public static partial class SharePointUriHelper
    {
        /// <summary>
        /// The REST address of a path under a site: "{site}/_api/{path}".
        /// </summary>
        internal static string CreateApiUrl(string siteUrl, string apiPath)
        {
            return siteUrl.AppendIfNotEndsWith("/") + "_api/" + apiPath.RemoveIfStartsWith("/");
        }

        /// <summary>
        /// The REST path of a list found by its title, optionally followed by a path inside it.
        /// </summary>
        internal static string CreateListPath(string listTitle, string? path)
        {
            var listPath = "web/lists/GetByTitle('" + EscapeODataStringLiteral(listTitle) + "')";
            if (string.IsNullOrEmpty(path))
                return listPath;

            return listPath + "/" + path.RemoveIfStartsWith("/");
        }

        /// <summary>
        /// Doubles the single quotes of a value placed in an OData string literal.
        /// </summary>
        internal static string EscapeODataStringLiteral(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// The absolute address of a site-relative request URL.
        /// </summary>
        internal static string NormalizeUrl(string siteUrl, string relativeUrl)
        {
            return siteUrl.AppendIfNotEndsWith("/") + relativeUrl.RemoveIfStartsWith("/");
        }
    }
}
