using System;
using System.IO;
using Morph.CSContracts.Util;

namespace Morph
{
    /// <summary>
    /// Contains static method GetRelativePath, which accepts file name, project file path, and computes the relative file name.
    /// It is done in 3 steps and uses 2 methods in the .NET classes into a composition. The computation is needed because we need
    /// to refer to the child projects in such a way that it can be moved with the parent project from one directory folder to another, while keeping referrals intact.
    /// </summary>
    public static class RelativePathHelper
    {
        /// <summary>
        /// Returns fileName relative to the folder of projectFilePath, with backslashes, so a child
        /// project reference still resolves after the parent project folder is moved.
        /// </summary>
        public static string GetRelativePath(string fileName, string projectFilePath)
        {
            // When both paths are the same file, ignoring case, the result is just its file name,
            // for example "C:\P\a.proj" gives "a.proj".
            if (!StringUtil.AreStringsEqualCaseInsensitive(fileName, projectFilePath))
            {
                // The Uri constructor throws UriFormatException for a path that is not absolute;
                // callers are expected to catch it.
                Uri url = new(fileName);

                // Get the relative path. Note! if the fileName and the projectFilePath are the same then MakeRelativeUri gurarantees 
                // to return @"..\Filename", so we need special handling in this case.
                fileName = Uri.UnescapeDataString((projectFilePath == fileName ? new Uri(Path.GetDirectoryName(projectFilePath)) : new Uri(projectFilePath)).MakeRelativeUri(url).ToString());
                
                // Changing all "/" to "\".
                fileName = fileName.Replace("/", "\\");
            }
            else
                fileName = Path.GetFileName(fileName);

            return fileName;
        }

        /// <summary>
        /// Returns a relative path only for a local absolute path that lies under the project
        /// folder; null, empty, UNC, "//" paths and paths outside that folder come back unchanged.
        /// </summary>
        public static string? ConvertToRelativePathIfInProjectDirectory(string? fileName, string projectFilePath)
        {
            if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(projectFilePath) && !FileSystemUtil.PathIsUNC(fileName) && !FileSystemUtil.PathIsUNC(projectFilePath) && !fileName.StartsWith("//") && IsUnderDirectory(fileName, Path.GetDirectoryName(projectFilePath)))
            {
                try
                {
                    return GetRelativePath(fileName, projectFilePath);
                } catch (UriFormatException)
                {
                    // GetRelativePath may throw an UriFormatException if a path is not absolute.
                    // We couldn't create relative path. No change.
                    return fileName;
                }
            }
            else
                return fileName;
        }

        private static bool IsUnderDirectory(string fileName, string? directory)
        {
            if (!StringUtil.StringStartsWithCaseInsensitive(fileName, directory))
                return false;
            if (string.IsNullOrEmpty(directory) || directory.EndsWith('\\') || directory.EndsWith('/') || fileName.Length == directory.Length)
                return true;
            char next = fileName[directory.Length];
            return next == '\\' || next == '/';
        }
    }
}
