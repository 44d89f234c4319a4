using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Google.Apis.Auth.OAuth2;

using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Renmerix.DataDrivers.GoogleApi.Drive;
using File = Google.Apis.Drive.v3.Data.File; // the build's implicit System.IO using would make File ambiguous

using Morph.CSContracts.Util;


namespace Morph.DataDrivers.GoogleApi.Drive
{
    /// <summary>
    /// Resolved paths in Google Drive.
    /// </summary>
    public class GoogleDrivePathResolver
    {
        readonly File rootFolder = null;


        /// <summary>
        /// The root folder
        /// </summary>
        public File RootFolder => rootFolder;


        /// <summary>
        /// Instantiates an instance of this class.
        /// </summary>
        private GoogleDrivePathResolver(File rootFolder)
        {
            if (rootFolder == null)
            {
                throw new ArgumentNullException("rootFolder");
            }

            this.rootFolder = rootFolder;
        }



        /// <summary>
        /// Instantiates an instance of this class.
        /// </summary>
        public async static Task<GoogleDrivePathResolver> Create(DriveService service, string rootFolderId, CancellationToken cancellationToken)
        {
            StringUtil.EnsureNonEmptyStringArgument(rootFolderId, "rootFolderId");

            var rootFolder = await GoogleDriveUtil.GetFileByIdWithMainFieldsAsync(service, rootFolderId, cancellationToken);

            return new GoogleDrivePathResolver(rootFolder);
        }


        /// <summary>
        /// Resolve file with a path (without silent file creation)
        /// </summary>
        public static async Task<GoogleDrivePathInfo> ResolveFilesByPath(UserCredential credential, string rootFolderId, string path, CancellationToken cancellationToken)
        {
            using (var service = GoogleDriveUtil.CreateDriveService(credential))
            {
                var pathResolver = await GoogleDrivePathResolver.Create(service, rootFolderId, cancellationToken);

                var info = await pathResolver.GetPathInfo(service, path, cancellationToken);

                return info;

            }
        }


        /// <summary>
        /// Splits path into items
        /// </summary>
        static string[] SplitPath(string path)
        {
            path = path.Trim();
            if (path.StartsWith(@"/"))
            {
                path = path.Substring(1);
            }
            if (path.EndsWith(@"/"))
            {
                path = path.Substring(0, path.Length - 1);
            }
            var items = path.Split('/');

            return items;
        }


        /// <summary>
        /// Resolves the path from the root folder using a single name lookup for all segments, then
        /// walks the segments keeping only candidates whose parent is the item found for the
        /// previous segment. Several matches are returned when names repeat.
        /// </summary>
        async Task<List<FoundItem>> GetPathInfoRelaxed(DriveService service, string path, CancellationToken cancellationToken)
        {
            var segments = SplitPath(path);

            // Get all files by thos names
            var filesList = await GoogleDriveUtil.GetFilesByNamesAsync(service, segments, cancellationToken);

            // Mapping of name to files
            var files = filesList.GroupBy(a => a.Name).ToDictionary(a => a.Key);
            var items = new List<FoundItem>();

            var requireFolder = path.EndsWith("/");

            // Recursive function to resolve a file. Starts with segment[0]
            void FindItems(int i, PathItem parent)
            {
                var isLast = i == (segments.Length - 1);
                var segment = segments[i];
                // A segment with no file of that name ends this branch; the fallback below can
                // still record the parent as the place for a new item.
                if (files.ContainsKey(segment))
                {
                    foreach (var fileCandidate in files[segment])
                    {
                        if (fileCandidate.HasParent(parent.Item))
                        {
                            if (isLast)
                            {
                                // A trailing slash in the typed path means only a folder or folder
                                // shortcut may match the last segment.
                                if (!requireFolder || fileCandidate.IsFolderOrFolderShortcut())
                                {
                                    // Found a file/folder or deepest parent folder
                                    items.Add(new FoundItem(parent, fileCandidate));
                                }
                            }
                            else
                            {
                                FindItems(i + 1, new PathItem(fileCandidate, parent));
                            }
                        }
                    }
                }

                // Only added when nothing was found at all, so a partial branch never hides a real
                // match. For "a/b/c" where "c" is missing under "a/b", the result is the "b" item
                // with no file, meaning a new "c" belongs there.
                if (items.Count == 0 && isLast)
                {
                    items.Add(new FoundItem(parent, null));
                }
            }

            // Start resolving a file
            FindItems(0, new PathItem(rootFolder, null));

            return items;
        }




        /// <summary>
        /// Walks the tree one folder listing at a time, matching names as prefixes of the remaining
        /// text, so names that themselves contain "/" can still be resolved.
        /// </summary>
        async Task<List<FoundItem>> GetPathInfoLessRelaxed(DriveService service, string path, CancellationToken cancellationToken)
        {
            var bag = new ConcurrentBag<FoundItem>();

            // Walking path
            async Task GetPathInfo(string remaining, PathItem current)
            {
                var files = await GoogleDriveUtil.GetFilesListAsync(service, current.Item.GetTargetId(), cancellationToken);

                // Foreach among "parents" children
                foreach (var file in files)
                {
                    // If remaining portion startes with file name
                    if (remaining.StartsWith(file.Name))
                    {
                        // The remaining path without current file name part
                        var nextRemaining = remaining.Substring(file.Name.Length);
                        // For remaining "docs/" and a folder named "docs", the rest is "/" and the
                        // folder is accepted; a plain file needs an exact end.
                        if (nextRemaining == string.Empty || (nextRemaining == @"/" && file.IsFolderOrFolderShortcut()))
                        {
                            // Found. 100%. All path is resolved. Yielding
                            bag.Add(new FoundItem(current, file));
                        }
                        else if (nextRemaining[0] == '/' && file.IsFolderOrFolderShortcut())
                        {
                            // Do the same with the part of the remaining path further
                            nextRemaining = nextRemaining.Substring(1);
                            await GetPathInfo(nextRemaining, new PathItem(file, current));
                        }
                    }
                }

                // Checked after all children are tried, so a missing-file entry is only added at
                // levels where no branch produced a match anywhere in the walk.
                if (bag.Count == 0)
                {
                    // Nothing found around
                    if (current.Item == rootFolder && remaining == @"/")
                    {
                        // Path "/" - root folder
                        bag.Add(FoundItem.FromRootFolder(this));
                    }
                    else if (IsLastPathPart(remaining))
                    {
                        // File to be created
                        bag.Add(new FoundItem(current, null));
                    }
                }
            }

            // Starts with the full path, including any leading slash; the caller retries without
            // it.
            await GetPathInfo(path, new PathItem(rootFolder, null));

            return bag.ToList();
        }


        /// <summary>
        /// Returns true if remainig path is the last items in a complete path
        /// </summary>
        /// <param name="remainingPath"></param>
        /// <returns></returns>
        public static bool IsLastPathPart(string remainingPath)
        {
            char pathDivider = '/';
            if (string.IsNullOrWhiteSpace(remainingPath))
            {
                throw new ArgumentException("Not empty value expected", "remainingPath");
            }

            // ignore the first letter if it is a backslash
            var firstDividerIndex = remainingPath[0] == pathDivider ? remainingPath.IndexOf(pathDivider, 1) : remainingPath.IndexOf(pathDivider);

            if (firstDividerIndex < 0)
            {
                // No backslash - it is the last part
                return true;
            }

            // if there is a backslash, it must be the last symbol
            return firstDividerIndex == remainingPath.Length - 1;
        }



        /// <summary>
        /// Finds target folder and file name to be created in it
        /// </summary>
        public async Task<GoogleDrivePathInfo> GetPathInfo(DriveService service, string parentFolderPath, string fileName, bool failOnMissingFolder, CancellationToken cancellationToken)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (parentFolderPath == null)
            {
                throw new ArgumentNullException("folderPath");
            }

            StringUtil.EnsureNonEmptyStringArgument(fileName, "fileName");

            GoogleDrivePathInfo info = await GetPathInfo(service, parentFolderPath, cancellationToken);
            bool requireFolder = false;
            if (failOnMissingFolder)
            {
                info.GetUniqueFolderOrFolderShortcut();
                requireFolder = true;
            }
            else
            {
                // Folders are found
                if (info.FindUniqueFolderOrFolderShortcut() == null)
                {
                    // Not unique folder or missing folder, so find files next to folders
                    requireFolder = false;
                }
                else
                {
                    // Unique folder has been found
                    requireFolder = true;
                }
            }

            var foundItems = new List<FoundItem>();
            // All matching folders are searched, not only a unique one, so duplicate folder names
            // can yield several files.
            var folderItems = info.GetFoldersOrFolderShortcusts();
            foreach (var folder in folderItems)
            {
                var files = await GoogleDriveUtil.GetFilesByNamesAsync(service, folder.Item.GetTargetId(), new[] { fileName }, cancellationToken);

                // No exception, add all found files near to foundItem
                foreach (var file in files)
                {
                    foundItems.Add(new FoundItem(folder.AsPathItem, file));
                }
            }



            // File is missing
            if (foundItems.Count == 0 && requireFolder)
            {
                foreach (var folder in info.GetFoldersOrFolderShortcusts())
                {
                    foundItems.Add(new FoundItem(folder.AsPathItem, null));
                }
            }


            return new GoogleDrivePathInfo(parentFolderPath, fileName, foundItems);
        }


        /// <summary>
        /// Checks if unique item exists under the specific path. No exceptions here
        /// </summary>
        /// <param name="service"></param>
        /// <param name="path"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<bool> IsUnqiueFileOrFolderExists(DriveService service, string path, CancellationToken cancellationToken)
        {
            var info = await GetPathInfo(service, path, cancellationToken);
            return info.FindUniqueFileOrFolderItem() != null;
        }


        /// <summary>
        /// Checks if unique folder and (not) matches of files and folders exists under the specific path. No exceptions here
        /// </summary>
        /// <param name="service"></param>
        /// <param name="path"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<bool> IsUniqueFolderExists(DriveService service, string path, bool allowShortcuts, CancellationToken cancellationToken)
        {
            var info = await GetPathInfo(service, path, cancellationToken);
            var folder = info.FindUniqueFolderOrFolderShortcut();
            if (folder == null)
            {
                return false;
            }

            // A unique folder reached through a shortcut counts only when shortcuts are allowed.
            if (folder.IsShortcut() && !allowShortcuts)
            {
                return false;
            }


            return true;
        }



        /// <summary>
        /// Checks if unique file exists under the specific path. No exceptions here
        /// </summary>
        /// <param name="service"></param>
        /// <param name="path"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<bool> IsUniqueFileExists(DriveService service, string path, bool allowFileShortcuts, CancellationToken cancellationToken)
        {
            var info = await GetPathInfo(service, path, cancellationToken);
            var file = info.FindFile();
            if (file == null)
            {
                return false;
            }

            if (file.IsShortcut() && !allowFileShortcuts)
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Resolved found path items by request
        /// </summary>
        public async Task<GoogleDrivePathInfo> GetPathInfo(DriveService service, string path, CancellationToken cancellationToken)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // Fails early, before any remote request, when cancellation was already requested.
            cancellationToken.ThrowIfCancellationRequested();

            path = path.Trim();
            if (path == string.Empty || path == @"/")
            {
                return new GoogleDrivePathInfo(path, new[] { FoundItem.FromRootFolder(this) });
            }


            List<FoundItem> items = null;
            // Trying to find the absolute path
            {
                items = await GetPathInfoRelaxed(service, path, cancellationToken);

                if (items.Any(a => a.IsItemFound))
                {
                    // A trailing slash is dropped from the stored path only on this branch; later
                    // branches keep the path as typed.
                    var normalizedPath = path;
                    if (normalizedPath.EndsWith("/"))
                    {
                        normalizedPath = normalizedPath.Substring(0, normalizedPath.Length - 1);
                    }
                    return new GoogleDrivePathInfo(normalizedPath, items);
                }
            }

            // A single name without slashes has nothing left for the prefix walk to split on, so
            // the root-level result, possibly only a missing-file placeholder, is final.
            if (!path.Contains('/'))
            {
                return new GoogleDrivePathInfo(path, items);
            }

            // Trying to find path with any prefix
            {
                items = await GetPathInfoLessRelaxed(service, path, cancellationToken);

                if (items.Any(a => a.IsItemFound))
                {
                    return new GoogleDrivePathInfo(path, items);
                }
            }



            // Trying to find the path without the root start slash
            if (path[0] == '/')
            {
                // A leading "/" in the prefix walk would need a child name starting with "/", so
                // the path is retried without it.
                var subItems = await GetPathInfoLessRelaxed(service, path.Substring(1), cancellationToken);

                if (subItems.Any(a => a.IsItemFound))
                {
                    items = subItems;
                }
                else if (items.Count == 0 && subItems.Count > 0)
                {
                    items = subItems;
                }
            }

            return new GoogleDrivePathInfo(path, items);
        }


    }
}
