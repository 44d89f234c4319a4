/*
 * Reads Exchange folder trees through EWS and turns them into a lookup from text path to folder.
 * getAllFolders pages through a deep FindFolders search below a root, and getAllMessageFolders
 * restricts that search by folder class. getAllMessageFoldersDictionary resolves the root id,
 * indexes the folders by id, then builds each path with getFolderPath, which walks parent ids up
 * to the root. getSubfolderByName finds one direct child by display name and reverses the
 * character substitution that getFolderPath applies to names. Duplicate ids or paths make the
 * dictionary builder throw rather than keep one entry.
 */
namespace Morph.Engine.Email.Exchange
{
    using Microsoft.Exchange.WebServices.Data;
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ExchangeFoldersLoader
    {
        /// <summary>
        /// Cancellation is checked once before the first request and again before each page, so a
        /// cancelled token throws OperationCanceledException between server calls but not during
        /// one.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
        public static List<Folder> getAllFolders(CancellationToken cancellationToken, ExchangeService service, FolderId rootFolderId, SearchFilter.SearchFilterCollection searchFilter)
        {
            cancellationToken.ThrowIfCancellationRequested();
            List<Folder> foldersOutput = new List<Folder>();
            bool flag = true;
            // Pages hold up to 1001 folders starting at offset 0; deep traversal returns every
            // descendant of the root, not only its direct children.
            FolderView view = new FolderView(0x3e9, 0) {
                PropertySet = new PropertySet(BasePropertySet.FirstClassProperties),
                Traversal = FolderTraversal.Deep
            };
            while (flag)
            {
                FindFoldersResults results;
                cancellationToken.ThrowIfCancellationRequested();
                // An empty filter collection is not sent, so the search then returns all
                // descendants.
                if (searchFilter.Count > 0)
                {
                    results = service.FindFolders(rootFolderId, searchFilter, view);
                }
                else
                {
                    results = service.FindFolders(rootFolderId, view);
                }
                foldersOutput.AddRange(results.Folders);
                // While the server reports more results, the next request starts at the offset it
                // returned; the loop ends after the first page that has no more.
                if (results.MoreAvailable)
                {
                    int? nextPageOffset = results.NextPageOffset;
                    view.Offset = nextPageOffset.Value;
                    continue;
                }
                flag = false;
            }
            return foldersOutput;
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static List<Folder> getAllMessageFolders(CancellationToken cancellationToken, ExchangeService service, FolderId rootFolderId)
        {
            // The single condition keeps only folders whose FolderClass contains the looked-up
            // text.
            SearchFilter.SearchFilterCollection searchFilter = new SearchFilter.SearchFilterCollection();
            searchFilter.Add(new SearchFilter.ContainsSubstring(FolderSchema.FolderClass, StringLookup.LookupString(-1667697112)));
            return getAllFolders(cancellationToken, service, rootFolderId, searchFilter);
        }

        /// <summary>
        /// Only the direct children of parentFolderId are searched, and the view asks for one
        /// result, so on several matches the first one returned is taken. When there is no match
        /// the result is None, as null.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
        public static FSharpOption<Folder> getSubfolderByName(CancellationToken token, ExchangeService service, FolderId parentFolderId, string folderName)
        {
            token.ThrowIfCancellationRequested();
            // Turns the substitute text back into the path separator, undoing the replacement
            // getFolderPath makes in display names.
            string escapedFolderName = folderName.Replace(StringLookup.LookupString(-1667697093), StringLookup.LookupString(-1667697120));
            SearchFilter.IsEqualTo searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, escapedFolderName);
            FindFoldersResults results = service.FindFolders(parentFolderId, searchFilter, new FolderView(1));
            return ((results.TotalCount <= 0) ? null : FSharpOption<Folder>.Some(results.Folders[0]));
        }

        /// <summary>
        /// The path is built recursively: a folder whose parent is the root, or whose parent is
        /// missing from idsMap, gives just its own name. Otherwise the parent's path, a separator
        /// and the name are joined. For example, with root R, folder A under R and folder B under
        /// A, A gives "A" and B gives "A" + separator + "B".
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static string getFolderPath(Dictionary<FolderId, Folder> idsMap, FolderId rootFolderId, Folder folder)
        {
            bool flag = LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FolderId>(folder.ParentFolderId, rootFolderId);
            bool flag5 = idsMap.ContainsKey(folder.ParentFolderId);
            // The separator is replaced inside each display name so that a name containing it
            // cannot be read as two path levels.
            return (((!flag && flag5) ? (getFolderPath(idsMap, rootFolderId, idsMap[folder.ParentFolderId]) + StringLookup.LookupString(-1667697120)) : string.Empty) + folder.DisplayName.Replace(StringLookup.LookupString(-1667697120), StringLookup.LookupString(-1667697093)));
        }

        /// <summary>
        /// Builds a dictionary from path to folder for every message folder under the root, and
        /// throws through F#'s failwithf-style formatter when two folders share an id or a path.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static Dictionary<string, Folder> getAllMessageFoldersDictionary(CancellationToken cancellationToken, ExchangeService service, FolderId rootFolderId)
        {
            List<Folder>.Enumerator enumerator;
            FolderId rootId;
            // An id with no UniqueId is bound to fetch the folder's actual Id, which getFolderPath
            // then compares against each folder's ParentFolderId to know where the path starts.
            if (rootFolderId.UniqueId == null)
            {
                rootId = Folder.Bind(service, rootFolderId).Id;
            }
            else
            {
                rootId = rootFolderId;
            }
            List<Folder> allFolders = getAllMessageFolders(cancellationToken, service, rootId);
            Dictionary<FolderId, Folder> foldersById = new Dictionary<FolderId, Folder>();
            // All ids are indexed before any path is built, because a folder's parent may appear
            // later in the list.
            using (enumerator = allFolders.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Folder current = enumerator.Current;
                    if (foldersById.ContainsKey(current.Id))
                    {
                        // A repeated id throws here with the id in the message instead of
                        // overwriting the earlier entry.
                        PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>(StringLookup.LookupString(-1667697061))).Invoke(current.Id.ToString());
                    }
                    else
                    {
                        foldersById.Add(current.Id, current);
                    }
                }
            }
            Dictionary<string, Folder> foldersPaths = new Dictionary<string, Folder>();
            using (enumerator = allFolders.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Folder currentFolder = enumerator.Current;
                    string folderPath = ExchangeFoldersLoader.getFolderPath(foldersById, rootId, currentFolder);
                    if (foldersPaths.ContainsKey(folderPath))
                    {
                        // Two folders with the same path, for example same-named siblings, throw
                        // with the path in the message.
                        PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Unit>, Unit>(new PrintfFormat<FSharpFunc<string, Unit>, Unit, string, Unit, string>(StringLookup.LookupString(-1667696768))).Invoke(folderPath);
                    }
                    else
                    {
                        foldersPaths.Add(folderPath, currentFolder);
                    }
                }
            }
            return foldersPaths;
        }
    }
}
