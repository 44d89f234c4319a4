/*
 * Builds ZIP archives from a directory tree and lists that tree as relative paths. A private
 * recursive walker yields every file and folder below a root, and each public method turns those
 * items into paths relative to the root. AddDirectoryTree writes the entries into a ZipArchive the
 * caller owns. The two async overloads create a new ZIP file on disk and write the entries into
 * it. The second of these first copies each file through a stream the caller supplies, using
 * cancellation tokens chosen per entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Util
{
    public static partial class ZipArchiveUtil
    {
        /// <summary>
        /// Walks depth first and lazily: a directory's files come first, then each subdirectory,
        /// each yielded just before its own contents, so a folder always precedes the items inside
        /// it.
        /// </summary>
        private static IEnumerable<FileSystemInfo> AllFilesAndFolders(DirectoryInfo path)
        {
            foreach (var subPath in path.GetFiles())
                yield return subPath;
            foreach (var subDir in path.GetDirectories())
            {
                yield return subDir;
                foreach (var item in AllFilesAndFolders(subDir))
                    yield return item;
            }
        }

        // This cleanly and concisely lists all of the files and folders, recursively, that descend from the given root path
        public static IEnumerable<string> AsEnumerable(this DirectoryInfo rootPath)
        {
            if (rootPath == null)
                throw new ArgumentNullException(nameof(rootPath));
            // Cuts off the root's full path and the separator after it, so root C:\data and file
            // C:\data\a\b.txt give a\b.txt.
            return AllFilesAndFolders(rootPath)
                .Select(path => path.FullName.Substring(rootPath.FullName.Length
                                                        + Path.DirectorySeparatorChar.ToString().Length));
        }

        public static void AddDirectoryTree(this ZipArchive zip, DirectoryInfo rootPath)
        {
            if (zip == null)
                throw new ArgumentNullException(nameof(zip));
            if (rootPath == null || !rootPath.Exists)
                throw new ArgumentException("does not exist", nameof(rootPath));
            // Folder names get a trailing slash so the archive stores them as directory entries;
            // files keep their relative path as the entry name.
            ZipArchiveEntry createZipEntry(FileSystemInfo item)
            {
                var path = item.FullName.Substring(rootPath.FullName.Length
                                                   + Path.DirectorySeparatorChar.ToString().Length);
                if (item is DirectoryInfo)
                    path += "/";
                return zip.CreateEntry(path, CompressionLevel.SmallestSize);
            }
            // The only source is AllFilesAndFolders, and it yields only FileInfo and DirectoryInfo
            // objects, so the default branch is not reached from here.
            void itemToZipEntry(FileSystemInfo item)
            {
                switch (item)
                {
                    case FileInfo file:
                    {
                        var entry = createZipEntry(file);
                        using var fileStream = file.OpenRead();
                        using var entryStream = entry.Open();
                        fileStream.CopyTo(entryStream);
                        break;
                    }
                    case DirectoryInfo dir:
                        // Directory entries are created but never opened, so they hold no data; an
                        // empty folder still shows up in the archive.
                        createZipEntry(dir);
                        break;
                    default:
                        throw new Exception("impossible");
                }
            }
            foreach (var item in AllFilesAndFolders(rootPath))
                itemToZipEntry(item);
        }

        public static async Task ExtractDirectoryTreeToZipAsync(
            this DirectoryInfo rootPath, string zipFilePath, Func<ZipArchiveEntry, CancellationToken> getEntryCancelToken)
        {
            if (rootPath == null || !rootPath.Exists)
                throw new ArgumentException("does not exist", nameof(rootPath));
            if (string.IsNullOrWhiteSpace(zipFilePath))
                throw new ArgumentException("is null or whitespace", nameof(zipFilePath));
            // Checks only the file name part of the path for invalid characters; the folder part
            // is left for FileStream to reject.
            if (Path.GetInvalidFileNameChars().Any(c => Path.GetFileName(zipFilePath).Contains(c)))
                throw new ArgumentException("is not a valid file name", nameof(zipFilePath));
            // CreateNew throws if the file already exists, so an existing archive is never
            // overwritten. The two using declarations dispose in reverse order, so the archive
            // writes its closing directory into the stream before the file closes.
            using var zipFile = new FileStream(zipFilePath, FileMode.CreateNew);
            using var zip = new ZipArchive(zipFile, ZipArchiveMode.Create);
            ZipArchiveEntry createZipEntry(FileSystemInfo item)
            {
                var path = item.FullName.Substring(rootPath.FullName.Length
                                                   + Path.DirectorySeparatorChar.ToString().Length);
                if (item is DirectoryInfo)
                    path += "/";
                return zip.CreateEntry(path, CompressionLevel.SmallestSize);
            }
            async Task itemToZipEntry(FileSystemInfo item)
            {
                switch (item)
                {
                    case FileInfo file:
                    {
                        var entry = createZipEntry(file);
                        using var fileStream = file.OpenRead();
                        using var entryStream = entry.Open();
                        // The token callback runs once for each file entry and gives the token
                        // that can cancel that file's copy.
                        await fileStream.CopyToAsync(entryStream, getEntryCancelToken.Invoke(entry));
                        break;
                    }
                    case DirectoryInfo dir:
                        createZipEntry(dir);
                        break;
                    default:
                        throw new Exception("impossible");
                }
            }
            foreach (var item in AllFilesAndFolders(rootPath))
                await itemToZipEntry(item);
        }

        public static async Task ExtractDirectoryTreeToZipAsync(
            this DirectoryInfo rootPath, string zipFilePath, Func<ZipArchiveEntry, CancellationToken> getEntryCancelToken,
            Func<ZipArchiveEntry, CancellationToken, Task<Stream>> tempOutputStreamProv)
        {
            if (rootPath == null || !rootPath.Exists)
                throw new ArgumentException("does not exist", nameof(rootPath));
            if (string.IsNullOrWhiteSpace(zipFilePath))
                throw new ArgumentException("is null or whitespace", nameof(zipFilePath));
            if (Path.GetInvalidFileNameChars().Any(c => Path.GetFileName(zipFilePath).Contains(c)))
                throw new ArgumentException("is not a valid file name", nameof(zipFilePath));
            using var zipFile = new FileStream(zipFilePath, FileMode.CreateNew);
            using var zip = new ZipArchive(zipFile, ZipArchiveMode.Create);
            ZipArchiveEntry createZipEntry(FileSystemInfo item)
            {
                var path = item.FullName.Substring(rootPath.FullName.Length
                                                   + Path.DirectorySeparatorChar.ToString().Length);
                if (item is DirectoryInfo)
                    path += "/";
                return zip.CreateEntry(path, CompressionLevel.SmallestSize);
            }
            async Task itemToZipEntry(FileSystemInfo item)
            {
                switch (item)
                {
                    case FileInfo file:
                    {
                        var entry = createZipEntry(file);
                        using var fileStream = file.OpenRead();
                        using var entryStream = entry.Open();
                        // The callback supplies a stream for this entry, and the file is copied
                        // into it before anything is written to the archive. The token callback is
                        // called separately for the request and for each of the two copies, so
                        // each step may get a different token.
                        using var tempOutputStream = await tempOutputStreamProv.Invoke(entry, getEntryCancelToken.Invoke(entry));
                        await fileStream.CopyToAsync(tempOutputStream, getEntryCancelToken.Invoke(entry));
                        // Rewinds the stream so the second copy starts at the first byte. This
                        // needs a seekable stream: setting Position on a stream that cannot seek
                        // throws.
                        tempOutputStream.Position = 0;
                        // Only what the stream returns after the rewind reaches the archive entry.
                        // The staging stream is disposed at the end of this case, before the entry
                        // stream and the file stream.
                        await tempOutputStream.CopyToAsync(entryStream, getEntryCancelToken.Invoke(entry));
                        break;
                    }
                    case DirectoryInfo dir:
                        createZipEntry(dir);
                        break;
                    default:
                        throw new Exception("impossible");
                }
            }
            // The items are awaited one at a time in walk order, which keeps at most one entry
            // open, as Create mode requires.
            foreach (var item in AllFilesAndFolders(rootPath))
                await itemToZipEntry(item);
        }
    }
}
