using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.IO.Enumeration;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// Provides safe file system enumeration methods that handle malformed paths gracefully.
    /// These extensions prevent exceptions caused by null characters, excessively long paths,
    /// or other malformed entries that might exist on network shares.
    /// </summary>
    public static partial class SafeFileSystemExtensions
    {
        /// <summary>
        /// Safely enumerates directories, filtering out entries with malformed paths.
        /// </summary>
        /// <param name="fileSystem">The file system to use for enumeration.</param>
        /// <param name="directoryPath">The path to enumerate.</param>
        /// <returns>A collection of valid directory info objects.</returns>
        public static IEnumerable<DirectoryInfoBase> EnumerateDirectoriesSafe(
            this IFileSystem fileSystem,
            string directoryPath)
        {
            // Paths handed back by sftp backends can carry a trailing null-character segment, so
            // the path is cut at the first null before it is resolved, or the underlying directory
            // could not be reached.
            directoryPath = NormalizeProviderPath(directoryPath);

            var directoryInfo = fileSystem.DirectoryInfo.FromDirectoryName(directoryPath);
            return EnumerateDirectoriesSafe(fileSystem, directoryInfo);
        }

        /// <summary>
        /// Safely enumerates files, filtering out entries with malformed paths.
        /// </summary>
        /// <param name="fileSystem">The file system to use for enumeration.</param>
        /// <param name="directoryPath">The path to enumerate.</param>
        /// <param name="searchPattern">Optional search pattern to filter files.</param>
        /// <returns>A collection of valid file info objects.</returns>
        public static IEnumerable<FileInfoBase> EnumerateFilesSafe(
            this IFileSystem fileSystem,
            string directoryPath,
            string searchPattern = "*")
        {
            directoryPath = NormalizeProviderPath(directoryPath);

            var directoryInfo = fileSystem.DirectoryInfo.FromDirectoryName(directoryPath);
            return EnumerateFilesSafe(fileSystem, directoryInfo, searchPattern);
        }

        /// <summary>
        /// Safely enumerates file paths recursively without letting the underlying filesystem
        /// throw on malformed directory entries encountered during enumeration.
        /// </summary>
        /// <param name="fileSystem">The file system to use for enumeration.</param>
        /// <param name="rootPath">The path to start enumeration from.</param>
        /// <param name="searchPattern">Search pattern to filter files.</param>
        /// <returns>A collection of valid file paths.</returns>
        public static IEnumerable<string> EnumerateFilePathsSafeRecursive(
            this IFileSystem fileSystem,
            string rootPath,
            string searchPattern = "*")
        {
            rootPath = NormalizeProviderPath(rootPath);

            // An explicit stack instead of recursion keeps deep trees from growing the call stack.
            // The order is depth-first: the directory pushed last is visited next.
            var pendingDirectories = new Stack<IDirectoryInfo>();
            pendingDirectories.Push(fileSystem.DirectoryInfo.FromDirectoryName(rootPath));

            while (pendingDirectories.Count > 0)
            {
                var currentDirectory = pendingDirectories.Pop();

                // Files of a directory are yielded before its subdirectories are pushed, so every
                // file path of one directory comes out in a single run.
                foreach (var file in EnumerateFilesSafe(fileSystem, currentDirectory, searchPattern))
                    yield return file.FullName;

                // Results are read lazily. A directory is listed only when it is popped, so a
                // caller that stops early never lists the rest of the tree.
                foreach (var directory in EnumerateDirectoriesSafe(fileSystem, currentDirectory))
                    pendingDirectories.Push(directory);
            }
        }

        /// <summary>
        /// Checks whether a path string contains a null character, which can cause
        /// native API calls to silently truncate the path.
        /// </summary>
        private static bool ContainsNull(string path)
        {
            return path.IndexOf('\0') >= 0;
        }

        /// <summary>
        /// Strips a trailing null-character segment that some sftp backends append in directory listings.
        /// Such entries may still contain real files underneath, so they must be normalized before enumeration.
        /// </summary>
        private static string FixEnumeratedPath(string path)
        {
            var nullIndex = path.IndexOf('\0');
            return nullIndex >= 0 ? path.Substring(0, nullIndex) : path;
        }

        /// <summary>
        /// Rebex SFTP can return navigation entries such as "." and ".." while enumerating directories.
        /// Traversal should only attempt to descend into real child directories.
        /// </summary>
        private static bool IsNavigationDirectory(IFileSystem fileSystem, string path)
        {
            // The null segment and trailing separators are removed first; otherwise GetFileName
            // would return an empty name for "a/./" and a navigation entry would be taken as a
            // real child.
            path = FixEnumeratedPath(path).TrimEnd('\\', '/');
            var name = fileSystem.Path.GetFileName(path);
            // Following "." or ".." would revisit the same directory or its parent, and the
            // traversal would never end.
            return name == "." || name == "..";
        }

        /// <summary>
        /// Some sftp backends append a trailing null-character segment to directory paths in resolved results.
        /// Truncating at that position allows traversal to continue into the underlying directory.
        /// </summary>
        public static string NormalizeProviderPath(string path)
        {
            // Null is passed straight back so callers see the same null they gave, not an
            // exception from IndexOf.
            if (path == null)
                return null;

            // Everything from the first null onward is dropped, e.g. "/data/in\0x" becomes
            // "/data/in". A path with no null is returned unchanged.
            var nullIndex = path.IndexOf('\0');
            return nullIndex >= 0 ? path.Substring(0, nullIndex) : path;
        }

        private static string NormalizeSearchPattern(string searchPattern)
        {
            // An empty or whitespace pattern is treated as "*", so a blank filter matches every
            // file instead of none.
            return string.IsNullOrWhiteSpace(searchPattern) ? "*" : searchPattern;
        }

        private static bool MatchesSearchPattern(string fileName, string searchPattern)
        {
            // The match ignores case whatever the backend's own rules, so "*.CSV" also matches
            // "report.csv".
            return FileSystemName.MatchesSimpleExpression(searchPattern, fileName, ignoreCase: true);
        }
    }
}
