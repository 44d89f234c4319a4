using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Zipping and unzipping of files and folders for the file commands and the file manager.
    /// </summary>
    public static partial class ZipArchiveUtil
    {
        /// <summary>
        /// Writes an archive (replacing an existing one) that holds the one file under its name.
        /// </summary>
        public static void ZipOneFile(string filePath, string archivePath)
        {
            using var zip = ZipFile.Open(CreateNewArchive(archivePath), ZipArchiveMode.Create);
            zip.CreateEntryFromFile(filePath, Path.GetFileName(filePath), CompressionLevel.SmallestSize);
        }

        /// <summary>
        /// Writes an archive (replacing an existing one) of everything below the folder; with includeFolder the
        /// entries lie below the folder's own name.
        /// </summary>
        public static void ZipFolder(string folderPath, string archivePath, CancellationToken token, bool includeFolder)
        {
            var root = new DirectoryInfo(folderPath);
            if (!root.Exists)
            {
                throw new DirectoryNotFoundException($"Folder '{folderPath}' does not exist.");
            }

            var prefix = includeFolder ? root.Name + "/" : string.Empty;
            var archiveFullPath = Path.GetFullPath(archivePath);
            using var zip = ZipFile.Open(CreateNewArchive(archivePath), ZipArchiveMode.Create);
            if (includeFolder)
            {
                zip.CreateEntry(prefix);
            }

            foreach (var item in AllFilesAndFolders(root))
            {
                token.ThrowIfCancellationRequested();
                var relative = Path.GetRelativePath(root.FullName, item.FullName).Replace(Path.DirectorySeparatorChar, '/');
                if (item is DirectoryInfo)
                {
                    zip.CreateEntry(prefix + relative + "/");
                }
                else if (!string.Equals(item.FullName, archiveFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    // An archive written inside the folder it zips is left out of itself.
                    zip.CreateEntryFromFile(item.FullName, prefix + relative, CompressionLevel.SmallestSize);
                }
            }
        }

        /// <summary>
        /// Writes an archive (replacing an existing one) of the files. Files of the same name (from different
        /// folders) are resolved by collisionResolution: the newer or the older one is kept, all are kept under
        /// unique names ("name (2).ext"), or the run halts. progress gets the file name, its index and the count.
        /// </summary>
        public static async Task ZipListOfFilesAsync(string[] filePaths, ZipFileCollisionResolution collisionResolution, string zipFilePath,
            Action<string, int, int> progress, CancellationToken token)
        {
            ArgumentNullException.ThrowIfNull(filePaths);
            var entries = new List<(string Path, string EntryName)>();
            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var group in filePaths.GroupBy(p => Path.GetFileName(p), StringComparer.OrdinalIgnoreCase))
            {
                var files = group.ToArray();
                if (files.Length == 1)
                {
                    entries.Add((files[0], group.Key));
                    usedNames.Add(group.Key);
                    continue;
                }

                switch (collisionResolution)
                {
                    case ZipFileCollisionResolution.KeepNewer:
                        entries.Add((files.OrderByDescending(File.GetLastWriteTimeUtc).First(), group.Key));
                        usedNames.Add(group.Key);
                        break;
                    case ZipFileCollisionResolution.KeepOlder:
                        entries.Add((files.OrderBy(File.GetLastWriteTimeUtc).First(), group.Key));
                        usedNames.Add(group.Key);
                        break;
                    case ZipFileCollisionResolution.Rename:
                        foreach (var file in files)
                        {
                            var name = UniqueName(group.Key, usedNames);
                            entries.Add((file, name));
                        }
                        break;
                    default:
                        throw new IOException($"Several files to zip are named '{group.Key}'.");
                }
            }

            using var zip = ZipFile.Open(CreateNewArchive(zipFilePath), ZipArchiveMode.Create);
            for (int i = 0; i < entries.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                progress?.Invoke(entries[i].Path, i, entries.Count);
                var entry = zip.CreateEntry(entries[i].EntryName, CompressionLevel.SmallestSize);
                entry.LastWriteTime = File.GetLastWriteTime(entries[i].Path);
                await using var source = File.OpenRead(entries[i].Path);
                await using var target = entry.Open();
                await source.CopyToAsync(target, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Extracts the archive into the folder (created when missing). With
        /// andCreateSubfolderIfArchiveHasSeveralEntries, an archive of more than one top-level entry goes into a
        /// subfolder named after the archive. An existing file is overwritten, the new one renamed ("name (2).ext"),
        /// or the run halted, as replaceExistingFile says.
        /// </summary>
        public static void UnzipFile(string zipFilePath, string targetFolderPath, bool andCreateSubfolderIfArchiveHasSeveralEntries,
            FileExistsOptionWithRename replaceExistingFile)
        {
            using var zip = ZipFile.OpenRead(zipFilePath);
            var target = targetFolderPath;
            if (andCreateSubfolderIfArchiveHasSeveralEntries
                && zip.Entries.Select(e => e.FullName.Replace('\\', '/').Split('/')[0]).Distinct().Count() > 1)
            {
                target = Path.Combine(targetFolderPath, Path.GetFileNameWithoutExtension(zipFilePath));
            }

            var root = Path.GetFullPath(target);
            Directory.CreateDirectory(root);
            foreach (var entry in zip.Entries)
            {
                var destination = Path.GetFullPath(Path.Combine(root, entry.FullName));
                if (!destination.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    throw new IOException($"The archive entry '{entry.FullName}' lies outside the target folder.");
                }

                if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                {
                    Directory.CreateDirectory(destination);
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                if (File.Exists(destination))
                {
                    switch (replaceExistingFile)
                    {
                        case FileExistsOptionWithRename.Overwrite:
                            break;
                        case FileExistsOptionWithRename.Rename:
                            destination = UniqueFilePath(destination);
                            break;
                        default:
                            throw new IOException($"File '{destination}' already exists.");
                    }
                }

                entry.ExtractToFile(destination, overwrite: true);
            }
        }

        /// <summary>
        /// Extracts the archive into a folder that holds nothing yet (created when missing).
        /// </summary>
        public static void UnzipFileToEmptyDirectory(string zipFilePath, string directory)
        {
            if (Directory.Exists(directory) && Directory.EnumerateFileSystemEntries(directory).Any())
            {
                throw new IOException($"Folder '{directory}' is not empty.");
            }

            ZipFile.ExtractToDirectory(zipFilePath, directory);
        }

        private static string CreateNewArchive(string archivePath)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(archivePath));
            Directory.CreateDirectory(folder);
            if (File.Exists(archivePath))
            {
                File.Delete(archivePath);
            }

            return archivePath;
        }

        private static string UniqueName(string name, HashSet<string> usedNames)
        {
            var candidate = name;
            for (int n = 2; !usedNames.Add(candidate); n++)
            {
                candidate = Path.GetFileNameWithoutExtension(name) + $" ({n})" + Path.GetExtension(name);
            }

            return candidate;
        }

        private static string UniqueFilePath(string path)
        {
            var folder = Path.GetDirectoryName(path);
            var candidate = path;
            for (int n = 2; File.Exists(candidate); n++)
            {
                candidate = Path.Combine(folder, Path.GetFileNameWithoutExtension(path) + $" ({n})" + Path.GetExtension(path));
            }

            return candidate;
        }
    }
}
