using System;
using Morph.CSContracts.Util;
namespace Morph.DataDrivers.GoogleApi.Drive
{
    public static class GoogleDrivePathUtil
    {
        /// <summary>The separator of Google Drive paths, as Combine writes it.</summary>
        public const string PathSeparator = "/";

        /// <summary>
        /// Combines paths for the Google Drive style.
        /// </summary>
        /// <param name="serverFolder">Server folder without file name (like /asdf/dir1/)</param>
        /// <param name="fileName">File name with optional folder path (i.e. /dir1/file1.txt)</param>
        public static string Combine(string serverFolder, string fileName)
        {
            // Both parts are only trimmed here; with these flags no slash is added and an empty
            // part stays empty instead of becoming root.
            serverFolder = PreparePath(serverFolder, false, false, true);
            fileName = PreparePath(fileName, false, false, true);

            // An empty folder yields the file name unchanged, so no separator is placed in front
            // of it.
            if (serverFolder == string.Empty)
            {
                return fileName;
            }

            return NixBasedPathUtil.Combine(serverFolder, fileName);
        }

        /// <summary>
        /// Normalizes a path
        /// </summary>
        public static string PreparePath(string path, bool addEndSeparator, bool addStartSlash = true, bool pathCanBeEmpty = false)
        {
            // Null is treated like an empty path, so it follows the same root or empty rule below.
            path = path ?? string.Empty;
            path = path.Trim();
            if (path.Length > 0)
            {
                // Adds leading slash if needed
                if (addStartSlash && !path.StartsWith("/"))
                {
                    path = "/" + path;
                }
                // Adds ending slash if needed
                if (addEndSeparator)
                {
                    if (!path.EndsWith("/"))
                    {
                        path += "/";
                    }
                }
            }
            else
            {
                // Empty or whitespace-only input becomes "/" unless the caller allows an empty
                // result.
                if (!pathCanBeEmpty)
                {
                    path = "/"; // Using root by default
                }
            }
            return path;
        }

    }
}
