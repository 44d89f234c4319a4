/*
 * Detects which files differ between two folder trees. It lists each tree recursively, turns every
 * full path into a path relative to its root, and splits the relative paths case-insensitively
 * into three groups: files only in the other folder, files only in the base folder, and files in
 * both. Files present in both are then read again under each root, and a pair counts as modified
 * when size or UTC last-write time differ. Compare is the entry point and runs
 * ListFilesRecursively for each root, then BuildFolderCompareResult, which calls
 * BuildComparisonData and BuildComparisionItem once per root. All file-system access goes through
 * the injected IFileSystem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using Morph.Server.BusinessLogic.Helper;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Utility for folder compare manipulations. Implemented for external/internal folder modification detection.
    /// </summary>
    public class FolderCompareUtility : IFolderCompareUtility
    {
        private readonly IFileSystem _fileSystem;

        public FolderCompareUtility(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Appends every file under fullPath to list.Files, depth first, and does not descend into
        /// excludedFolder. Compare passes the other root as excludedFolder, so a folder nested
        /// inside the compared one is not listed as part of it. A folder that does not exist is
        /// skipped without any entry being recorded.
        /// </summary>
        private void ListFilesRecursively(string fullPath, DirectoryList list, string excludedFolder,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!_fileSystem.Directory.Exists(fullPath)) return;
            if (excludedFolder != null && fullPath.Equals(excludedFolder, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            // A failure in this folder records one FolderError for fullPath and abandons its
            // remaining files and subfolders, but entries already added stay in the list. A
            // failure inside a recursive call is caught by that call, so sibling folders are still
            // listed.
            try
            {
                var current = _fileSystem.DirectoryInfo.FromDirectoryName(fullPath);

                foreach (var file in _fileSystem.EnumerateFilesSafe(current, "*"))
                {
                    list.Files.Add(new DirectoryListItem.File(file.FullName));
                }

                foreach (var dir in _fileSystem.EnumerateDirectoriesSafe(current))
                {
                    ListFilesRecursively(dir.FullName, list, excludedFolder, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                list.FolderErrors.Add(new DirectoryListItem.FolderError(fullPath, ex));
            }
        }

        /// <summary>
        /// Resolves relativeFilePath under basePath and captures the file's UTC last-write time and
        /// length. It does not let exceptions escape; any failure becomes an Error detail instead.
        /// </summary>
        private ComparisonItem BuildComparisionItem(string basePath, string relativeFilePath)
        {
            var fullPath = "";
            try
            {
                // The leading separator is trimmed because Path.Combine returns the second
                // argument unchanged when it is rooted. Without the trim, "\x\f.txt" (or "/x/f.txt"
                // where the separator is the slash) would drop basePath.
                fullPath = _fileSystem.Path.Combine(basePath, relativeFilePath.TrimStart('\\', '/'));
            
                // A failure while reading metadata keeps the combined path. A failure in
                // Path.Combine itself reaches the outer catch, which passes an empty path because
                // ComparisonItem rejects null.
                try
                {
                    var file = _fileSystem.FileInfo.FromFileName(fullPath);
                    return new ComparisonItem(fullPath, relativeFilePath,
                        new FileDetails.Info(file.LastWriteTimeUtc, file.Length));
                }
                catch (Exception ex)
                {
                    return new ComparisonItem(fullPath, relativeFilePath, new FileDetails.Error(ex));    
                }
            }
            catch (Exception ex)
            {
                return new ComparisonItem("", relativeFilePath, new FileDetails.Error(ex));
            }
        }

        /// <summary>
        /// Produces one ComparisonItem per relative path under basePath. It is called once per root
        /// with the same set, so both resulting lists hold the same relative paths.
        /// </summary>
        private List<ComparisonItem> BuildComparisonData(HashSet<string> maybeModifiedFilesList, string basePath)
        {
            if (maybeModifiedFilesList == null) throw new ArgumentNullException(nameof(maybeModifiedFilesList));
            if (basePath == null) throw new ArgumentNullException(nameof(basePath));

            var list = new List<ComparisonItem>();

            foreach (var pair in maybeModifiedFilesList)
            {
                list.Add(BuildComparisionItem(basePath, pair));
            }

            return list;
        }

        /// <summary>
        /// Compares 2 folders.
        /// </summary>
        /// <param name="baseFolderPath">Base folder path.</param>
        /// <param name="otherFolderPath">Other folder path (the one that is compared to the base folder).</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public FolderCompareResult Compare(string baseFolderPath, string otherFolderPath, CancellationToken cancellationToken)
        {
            if (baseFolderPath == null) throw new ArgumentNullException(nameof(baseFolderPath));
            if (otherFolderPath == null) throw new ArgumentNullException(nameof(otherFolderPath));
            cancellationToken.ThrowIfCancellationRequested();

            baseFolderPath = PathUtilityHelper.NormalizePathBackslash(baseFolderPath, addEndSeparator: false);
            otherFolderPath = PathUtilityHelper.NormalizePathBackslash(otherFolderPath, addEndSeparator: false);

            if (!_fileSystem.Directory.Exists(baseFolderPath))
            {
                throw new DirectoryNotFoundException($"Base folder \"{baseFolderPath}\" not found.");
            }

            if (!_fileSystem.Directory.Exists(otherFolderPath))
            {
                throw new DirectoryNotFoundException($"Folder \"{otherFolderPath}\" not found.");
            }

            if (!_fileSystem.Path.IsPathRooted(baseFolderPath))
            {
                throw new Exception($"Path \"{baseFolderPath}\" not rooted.");
            }

            if (!_fileSystem.Path.IsPathRooted(otherFolderPath))
            {
                throw new Exception($"Path \"{otherFolderPath}\" not rooted.");
            }

            var baseFolderList = new DirectoryList();
            var otherFolderList = new DirectoryList();
            // Each root is listed with the other root excluded. If one folder lies inside the
            // other, the inner tree is therefore not reported as added or missing files of the
            // outer one.
            ListFilesRecursively(baseFolderPath, baseFolderList, otherFolderPath, cancellationToken);
            ListFilesRecursively(otherFolderPath, otherFolderList, baseFolderPath, cancellationToken);

            //
            // compute the difference between the two folders:
            //

            // normalized paths:

            var baseFolderPathLength = baseFolderPath.Length;
            // Relative paths are the full paths cut at the root's length, so they keep a leading
            // separator. For example, root "C:\A" (length 4) and file "C:\A\sub\f.txt" give
            // "\sub\f.txt", which is why BuildComparisionItem trims that separator before
            // combining.
            var baseFiles = baseFolderList.Files.Select(x => x.FullFilePath.Substring(baseFolderPathLength)).ToArray();

            var newFolderPathLength = otherFolderPath.Length;
            var newFiles = otherFolderList.Files.Select(x => x.FullFilePath.Substring(newFolderPathLength)).ToArray();

            // All three sets compare case-insensitively, so "\A.txt" in one folder and "\a.txt" in
            // the other are the same file. Example: base {\a, \b} and other {\b, \c} give newOnly
            // {\c}, baseOnly {\a} and maybeModifiedFilesList {\b}.
            var newOnly = new HashSet<string>(newFiles, StringComparer.InvariantCultureIgnoreCase);
            newOnly.ExceptWith(baseFiles);

            var baseOnly = new HashSet<string>(baseFiles, StringComparer.InvariantCultureIgnoreCase);
            baseOnly.ExceptWith(newFiles);

            var maybeModifiedFilesList = new HashSet<string>(newFiles, StringComparer.InvariantCultureIgnoreCase);
            maybeModifiedFilesList.IntersectWith(baseFiles);

            cancellationToken.ThrowIfCancellationRequested();

            var resultList = BuildFolderCompareResult(
                newOnly,
                baseOnly,
                maybeModifiedFilesList,
                baseFolderPath,
                otherFolderPath,
                otherFolderList);

            // Only the first 2000 items are kept. Results are appended as folder errors, added,
            // missing, then per-file outcomes, so the later categories are the ones dropped. With
            // 2500 items, RemoveRange(2000, 500) removes the last 500.
            if (resultList.Count > 2000)
            {
                resultList.RemoveRange(2000, resultList.Count - 2000);
            }

            return new FolderCompareResult { Values = resultList };
        }

        /// <summary>
        /// Assembles the results in a fixed order: access errors for folders under the other root,
        /// then added files, then missing files, then the outcome of comparing each file present in
        /// both.
        /// </summary>
        private List<FolderCompareItem> BuildFolderCompareResult(
            HashSet<string> newFiles, 
            HashSet<string> removedFiles, 
            HashSet<string> maybeModifiedFilesList,
            string baseFolderPath,
            string newFolderPath,
            DirectoryList otherFolderList)
        {
            var resultList = new List<FolderCompareItem>();

            // Folder error paths are cut at the other root's length, the same way file paths are,
            // so they are relative too.
            resultList.AddRange(otherFolderList.FolderErrors.Select(x => new FolderCompareItem(x.FullFolderPath.Substring(newFolderPath.Length), DifferenceType.FolderAccessError)));
            resultList.AddRange(newFiles.Select(x => new FolderCompareItem(x, DifferenceType.FileAdded)));
            resultList.AddRange(removedFiles.Select(x => new FolderCompareItem(x, DifferenceType.FileMissing)));

            var baseComparisonList = BuildComparisonData(maybeModifiedFilesList, baseFolderPath);
            // Keyed case-insensitively by relative path so each base item finds its counterpart.
            // Keys cannot collide because the source set already uses the same comparer; a
            // collision would make ToDictionary throw.
            var otherComparisonList = BuildComparisonData(maybeModifiedFilesList, newFolderPath)
                .ToDictionary(x => x.RelativePath, StringComparer.InvariantCultureIgnoreCase);
            foreach (var comparisonItem in baseComparisonList)
            {
                // A file whose metadata could not be read in either folder is reported as
                // FileAccessError and is not compared. Otherwise the pair is FileModified only
                // when IsSameAs sees a difference, and identical pairs add nothing.
                switch (comparisonItem.ComparisonData)
                {
                    case FileDetails.Info baseInfo:
                    {
                        if (otherComparisonList.TryGetValue(comparisonItem.RelativePath, out var otherComparisonItem))
                        {
                            switch (otherComparisonItem.ComparisonData)
                            {
                                case FileDetails.Info newInfo:
                                {
                                    if (newInfo.IsSameAs(baseInfo)) continue;
                                    resultList.Add(new FolderCompareItem(otherComparisonItem.RelativePath, DifferenceType.FileModified));
                                    continue;
                                }
                                case FileDetails.Error:
                                {
                                    resultList.Add(new FolderCompareItem(otherComparisonItem.RelativePath, DifferenceType.FileAccessError));
                                    continue;
                                }
                                default:
                                {
                                    throw new NotSupportedException("BuildFolderCompareResult");
                                }
                            }
                        }
                        else
                        {
                            resultList.Add(new FolderCompareItem(comparisonItem.RelativePath, DifferenceType.FileMissing));
                        }
                        continue;
                    }
                    case FileDetails.Error:
                    {
                        resultList.Add(new FolderCompareItem(comparisonItem.RelativePath, DifferenceType.FileAccessError));
                        continue;
                    }
                    default:
                    {
                        throw new NotSupportedException("BuildFolderCompareResult");
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Accumulates one tree's listing; ListFilesRecursively passes the same instance through
        /// every recursion level.
        /// </summary>
        private class DirectoryList
        {
            public List<DirectoryListItem.File> Files { get; set; } = new();
            public List<DirectoryListItem.FolderError> FolderErrors { get; set; } = new();
        }

        private abstract class DirectoryListItem
        {
            protected DirectoryListItem()
            {
            }

            public sealed class File : DirectoryListItem
            {
                public string FullFilePath { get; }

                public File(string fullFilePath)
                {
                    FullFilePath = fullFilePath ?? throw new ArgumentNullException(nameof(fullFilePath));
                }
            }

            public sealed class FolderError : DirectoryListItem
            {
                public string FullFolderPath { get; }
                public Exception Exception { get; }

                public FolderError(string fullFolderPath, Exception exception)
                {
                    if (exception == null) throw new ArgumentNullException(nameof(exception));
                    FullFolderPath = fullFolderPath;
                    Exception = exception;
                }
            }
        }

        /// <summary>
        /// Intermediate compare data. Relative paths.
        /// </summary>
        private class ComparisonItem
        {
            public string FullFilePath { get; }
            public string RelativePath { get; }
            public FileDetails ComparisonData { get; }

            public ComparisonItem(string fullFilePath, string relativePath, FileDetails comparisonData)
            {
                if (fullFilePath == null) throw new ArgumentNullException(nameof(fullFilePath));
                if (relativePath == null) throw new ArgumentNullException(nameof(relativePath));
                FullFilePath = fullFilePath;
                RelativePath = relativePath;
                ComparisonData = comparisonData;
            }
        }

        /// <summary>
        /// Holds the result of reading one file's metadata: Info on success, Error on failure. The
        /// switches in BuildFolderCompareResult throw NotSupportedException for any other subtype.
        /// </summary>
        private abstract class FileDetails
        {
            protected FileDetails()
            {
            }

            public class Info : FileDetails
            {
                public DateTime LastModified { get; }

                public long FileSize { get; }

                public Info(DateTime lastModified, long fileSize)
                {
                    LastModified = lastModified;
                    FileSize = fileSize;
                }

                /// <summary>
                /// Equality is exact on byte length and UTC last-write time. A content change that
                /// keeps both values is not detected, while merely touching a file reports it as
                /// modified.
                /// </summary>
                public bool IsSameAs(Info otherInfo)
                {
                    if (otherInfo == null) throw new ArgumentNullException(nameof(otherInfo));
                    return FileSize == otherInfo.FileSize
                           && LastModified == otherInfo.LastModified;
                }
            }

            public class Error : FileDetails
            {
                public Exception Exception { get; }

                public Error(Exception exception)
                {
                    Exception = exception;
                }
            }
        }
    }
}
