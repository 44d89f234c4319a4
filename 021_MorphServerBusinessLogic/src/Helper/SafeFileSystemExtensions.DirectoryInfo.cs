using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// The enumerations over a directory the path forms hand on to: entries whose path carries a null
    /// character are cut at it, navigation entries are skipped, file names are matched ignoring case,
    /// and a directory that cannot be listed (gone, denied, a malformed entry) ends the listing instead
    /// of throwing.
    /// </summary>
    public static partial class SafeFileSystemExtensions
    {
        public static IEnumerable<DirectoryInfoBase> EnumerateDirectoriesSafe(this IFileSystem fileSystem, IDirectoryInfo directory)
        {
            foreach (var path in EnumeratePathsSafe(() => directory.EnumerateDirectories()))
            {
                if (!IsNavigationDirectory(fileSystem, path))
                    yield return (DirectoryInfoBase)fileSystem.DirectoryInfo.New(path);
            }
        }

        public static IEnumerable<FileInfoBase> EnumerateFilesSafe(this IFileSystem fileSystem, IDirectoryInfo directory, string searchPattern = "*")
        {
            searchPattern = NormalizeSearchPattern(searchPattern);
            foreach (var path in EnumeratePathsSafe(() => directory.EnumerateFiles()))
            {
                if (MatchesSearchPattern(fileSystem.Path.GetFileName(path), searchPattern))
                    yield return (FileInfoBase)fileSystem.FileInfo.New(path);
            }
        }

        private static IEnumerable<string> EnumeratePathsSafe(Func<IEnumerable<IFileSystemInfo>> entries)
        {
            IEnumerator<IFileSystemInfo> enumerator;
            try
            {
                enumerator = entries().GetEnumerator();
            }
            catch (Exception ex) when (IsListingFailure(ex))
            {
                yield break;
            }

            using (enumerator)
            {
                while (true)
                {
                    string path;
                    try
                    {
                        if (!enumerator.MoveNext())
                            break;
                        path = enumerator.Current.FullName;
                    }
                    catch (Exception ex) when (IsListingFailure(ex))
                    {
                        break;
                    }

                    yield return ContainsNull(path) ? FixEnumeratedPath(path) : path;
                }
            }
        }

        private static bool IsListingFailure(Exception ex) =>
            ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is System.Security.SecurityException;
    }
}
