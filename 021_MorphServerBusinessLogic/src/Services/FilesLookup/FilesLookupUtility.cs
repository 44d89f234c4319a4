/*
 * Searches a folder tree for files whose names contain every search term and returns one page of
 * matches grouped by folder. Lookup checks the request, then builds a LookupContext holding the
 * split terms, the extension filter and the paging counters. ListFilesRecursively walks the tree
 * depth-first, taking files before subfolders and sorting both by name. Each file that passes
 * TryApplyConditions advances the shared position counter. Files inside the page go into a
 * DirectoryFilesList for their folder, and the walk stops one match past the page so that
 * HasMoreData can report whether more exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using System.IO.Abstractions;

namespace Morph.Server.BusinessLogic.Services.FilesLookup;

public class FilesLookupUtility : IFilesLookupUtility
{
    private readonly IFileSystem _fileSystem;
    private readonly IFileUtils _fileUtils;

    public FilesLookupUtility(IFileSystem fileSystem, IFileUtils fileUtils)
    {
        _fileSystem = fileSystem;
        _fileUtils = fileUtils;
    }

    public FilesLookupResult Lookup(FilesLookupRequest filesLookupRequest, PagingConfiguration pagingConfiguration, CancellationToken cancellationToken)
    {
        if (filesLookupRequest == null)
        {
            throw new ArgumentNullException(nameof(filesLookupRequest));
        }
            
        // Only a missing starting folder is an error; folders that are missing later in the walk
        // are skipped.
        if (!_fileSystem.Directory.Exists(filesLookupRequest.LookupFolderPath))
        {
            throw new DirectoryNotFoundException("Folder not found");
        }
            
        cancellationToken.ThrowIfCancellationRequested();
            
        List<DirectoryFilesList> resultCollection = new List<DirectoryFilesList>();
        var lookupContext = BuildLookupContext(filesLookupRequest, pagingConfiguration);
        ListFilesRecursively(lookupContext, lookupContext.InitialPathWithoutEndingSlash, resultCollection, cancellationToken);

        return new FilesLookupResult(resultCollection.ToArray(), lookupContext.HasMoreData());
    }

    private LookupContext BuildLookupContext(FilesLookupRequest filesLookupRequest, PagingConfiguration pagingConfiguration)
    {
        // A term that is empty or made only of spaces is kept whole as the single term; for
        // example "" gives [""], which matches every file. Otherwise the term is split on spaces
        // and repeats are dropped ignoring case, keeping the first spelling: "Sales sales q1"
        // gives ["Sales", "q1"].
        var lookupTerms = filesLookupRequest.LookupTerm.All(x => x == ' ')
            ? new[] {filesLookupRequest.LookupTerm}
            : filesLookupRequest.LookupTerm.Split(new [] {' '}, StringSplitOptions.RemoveEmptyEntries).GroupBy(item => item, StringComparer.OrdinalIgnoreCase).Select(g => g.Key).ToArray();

        return new LookupContext(
            filesLookupRequest.BaseFolderPath.TrimEnd('/', '\\'),
            filesLookupRequest.LookupFolderPath.TrimEnd('/', '\\'),
            lookupTerms,
            filesLookupRequest.IncludedFileExtensions,
            filesLookupRequest.IncludeHidden,
            pagingConfiguration);
    }

    private void ListFilesRecursively(LookupContext lookupContext, string fullPath, List<DirectoryFilesList> resultCollection, CancellationToken cancellationToken)
    {
        // Checked first so that no further folders are opened once the match just past the page
        // has been counted.
        if (!lookupContext.CanContinue())
            return;
            
        if (cancellationToken.IsCancellationRequested)
        {
            throw new OperationCanceledException();
        }
            
        if (!_fileSystem.Directory.Exists(fullPath))
        {
            return;
        }

        try
        {
            var directoryInfo = _fileSystem.DirectoryInfo.FromDirectoryName(fullPath);
            // This stays null until the folder's first in-page match, so folders with no match in
            // the page are left out of the result.
            DirectoryFilesList? directoryFilesList = null;
                
            // Sorting by name gives the same tree the same match order on every call, which keeps
            // Skip-based paging consistent between requests.
            foreach (var file in _fileSystem.EnumerateFilesSafe(directoryInfo, "*").OrderBy(x => x.Name))
            {
                if (!lookupContext.ShouldInclude(file))
                    continue;
                    
                var foundFile = TryApplyConditions(file, lookupContext);
                if (foundFile != null)
                {
                    // Called for every match, in range or not, because this call is what advances
                    // the shared position counter.
                    if (lookupContext.InPagingRange())
                    {
                        // The base folder itself is shown as "Public folder"; the comparison with
                        // its full name ignores case.
                        string folderName = string.Equals(directoryInfo.FullName, lookupContext.BaseFolderPathWithoutEndingSlash, StringComparison.OrdinalIgnoreCase)
                            ? "Public folder"
                            : directoryInfo.Name;
                        directoryFilesList ??= new DirectoryFilesList(folderName, MakeNixRelative(directoryInfo.FullName, lookupContext.BaseFolderPathWithoutEndingSlash), directoryInfo.LastWriteTimeUtc, directoryInfo.IsHidden());
                        directoryFilesList.AddFile(foundFile);
                    }

                    if (!lookupContext.CanContinue())
                        break;
                }
            }
                
            // Added before recursing, so a folder appears in the result ahead of its subfolders.
            if (directoryFilesList != null)
            {
                resultCollection.Add(directoryFilesList);
            }
                
            foreach (var subDirectory in _fileSystem.EnumerateDirectoriesSafe(directoryInfo).OrderBy(x => x.Name))
            {
                // A hidden subfolder is skipped together with its whole subtree unless hidden
                // items were requested.
                if (!lookupContext.ShouldInclude(subDirectory))
                    continue;
                    
                ListFilesRecursively(lookupContext, subDirectory.FullName, resultCollection, cancellationToken);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            //Just swallow the exception
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static string MakeNixRelative(string directoryInfoFullName, string lookupConditionsInitialPathWithoutEndingSlash)
    {
        // Keeps the part of the full path after the base path, which relies on the folder lying
        // under the base. For base C:\data and folder C:\data\in\a, this gives \in\a, which
        // PreparePath then formats with a leading slash.
        var path = directoryInfoFullName.Substring(lookupConditionsInitialPathWithoutEndingSlash.Length);
        return NixBasedPathUtil.PreparePath(path, addStartSlash: true);
    }
    
    private FoundFileEntity? TryApplyConditions(FileInfoBase file, LookupContext lookupContext)
    {
        if (lookupContext == null)
        {
            throw new ArgumentNullException(nameof(lookupContext));
        }

        var fileName = file.Name;
        // Files that IFileUtils reports as temporary never match.
        if (_fileUtils.IsTemporaryFile(fileName))
            return null;
            
        var fileExt = file.Extension;
            
        // file.Extension keeps the leading dot, as FileInfo does, so a filter entry matches only
        // when written with the dot, for example ".csv". The comparison ignores case.
        if (lookupContext.Extensions.Length > 0)
        {
            bool hasMatchingExtension = false;

            for (int i = 0; i < lookupContext.Extensions.Length; i++)
            {
                if (string.Equals(fileExt, lookupContext.Extensions[i], StringComparison.InvariantCultureIgnoreCase))
                {
                    hasMatchingExtension = true;
                    break;
                }
            }
                
            if (!hasMatchingExtension)
            {
                return null;
            }
        }

        int lookupTermsMatchesCounter = 0;
        // With an extension filter, only the name before the extension is searched. For
        // "report.csv" the matchable length is 10 - 4 = 6, so a hit for "csv" at position 7 ends
        // that term's scan without counting.
        int matchableLength = lookupContext.SearchFileNameOnly ? (fileName.Length - fileExt.Length) : fileName.Length;
            
        List<int>? highlightsList = null;
        for (int i = 0; i < lookupContext.LookupTerms.Length; i++)
        {
            string lookupTerm = lookupContext.LookupTerms[i];
            int termPosition = -1;
            bool any = false;
                
            // Records every occurrence of the term as a start and length pair in one flat list
            // shared by all terms. With no extension filter, "ab" in "abab.txt" gives 0,2 and then
            // 2,2.
            while ((termPosition = fileName.IndexOf(lookupTerm, termPosition + 1, StringComparison.InvariantCultureIgnoreCase)) != -1)
            {
                // A hit starting exactly at the dot is rejected, except an empty term at position 0.
                if (termPosition >= matchableLength && (lookupTerm.Length > 0 || termPosition > 0))
                    break;

                highlightsList ??= new List<int>();
                highlightsList.Add(termPosition);
                highlightsList.Add(lookupTerm.Length);
                any = true;
            }

            if (any)
            {
                lookupTermsMatchesCounter++;
            }
        }

        // Every term needs at least one hit. Because the terms were deduplicated, the counter can
        // reach the term count but never exceed it.
        if (lookupTermsMatchesCounter >= lookupContext.LookupTerms.Length)
        {
            return new FoundFileEntity(fileName, fileExt, file.Length, file.LastWriteTimeUtc, highlightsList?.ToArray() ?? Array.Empty<int>(), file.IsHidden());
        }

        return null;
    }

    /// <summary>
    /// Per-lookup state shared by every recursive call: the search settings plus the running count
    /// of matches, which drives paging.
    /// </summary>
    private class LookupContext
    {
        public string BaseFolderPathWithoutEndingSlash { get; }
        public string InitialPathWithoutEndingSlash { get; }
        public string[] LookupTerms { get; }
        public string[] Extensions { get; }
        public bool SearchFileNameOnly { get; }

        private long _itemPosition;
        private readonly long _rangeFrom;
        private readonly long _rangeTillIncluding;
        private bool _canContinue = true;
        private readonly bool _includeHidden;

        public LookupContext(string baseFolderPathWithoutEndingSlash, string initialPathWithoutEndingSlash, string[] lookupTerms, string[] extensions, bool includeHidden, PagingConfiguration pagingConfiguration)
        {
            if (pagingConfiguration == null)
            {
                throw new ArgumentNullException(nameof(pagingConfiguration));
            }
                
            BaseFolderPathWithoutEndingSlash = baseFolderPathWithoutEndingSlash ?? throw new ArgumentNullException(nameof(baseFolderPathWithoutEndingSlash));
            InitialPathWithoutEndingSlash = initialPathWithoutEndingSlash ?? throw new ArgumentNullException(nameof(initialPathWithoutEndingSlash));
            LookupTerms = lookupTerms ?? throw new ArgumentNullException(nameof(lookupTerms));
            Extensions = extensions ?? throw new ArgumentNullException(nameof(extensions));

            _rangeFrom = pagingConfiguration.Skip;
            _rangeTillIncluding = pagingConfiguration.Skip + pagingConfiguration.Limit;

            _includeHidden = includeHidden;
            // Name-only matching is switched on by the presence of an extension filter, not by a
            // separate request flag.
            SearchFileNameOnly = extensions.Length > 0;
        }

        /// <summary>
        /// Advances the position by one match and reports whether that match falls inside the page.
        /// With Skip 10 and Limit 5, matches 11 to 15 are returned. Match 16 is out of range, turns
        /// CanContinue false, and makes HasMoreData true because 16 &gt; 15. If only 15 matches
        /// exist, the walk ends at 15 and HasMoreData is false.
        /// </summary>
        public bool InPagingRange()
        {
            _itemPosition++;

            // Limit + 1 defines the range after which we can bail out, because that is a check for HasMore
            _canContinue = _itemPosition <= _rangeTillIncluding + 1;
                
            // We allow this function just to run for a little longer, just to be able to confirm we reached "paging limit"
            return _itemPosition > _rangeFrom && _itemPosition <= _rangeTillIncluding;
        }

        public bool CanContinue()
        {
            return _canContinue;
        }

        public bool HasMoreData()
        {
            return _itemPosition > _rangeTillIncluding;
        }

        public bool ShouldInclude(FileSystemInfoBase fileOrDir)
        {
            return _includeHidden || !fileOrDir.IsHidden();
        }
    }
}
