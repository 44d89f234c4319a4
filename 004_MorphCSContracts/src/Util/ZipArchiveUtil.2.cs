/*
 * Lazily lists every file and folder beneath a directory, depth first: each folder's files, then
 * each subfolder followed by its contents.
 */
namespace Morph.CSContracts.Util
{
    using System.Collections.Generic;
    using System.IO;

    public static class ZipArchiveUtil
    {
        private static IEnumerable<FileSystemInfo> AllFilesAndFolders(
          DirectoryInfo di)
        {
            // The folder is listed when enumeration reaches this point, not when the method is
            // called.
            FileInfo[] files = di.GetFiles();
            var fileIndex = 0;
            while (fileIndex < files.Length)
            {
                yield return files[fileIndex];
                ++fileIndex;
            }

            DirectoryInfo[] directories = di.GetDirectories();
            var directoryIndex = 0;
            while (directoryIndex < directories.Length)
            {
                yield return directories[directoryIndex];
                // The subfolder's contents follow it directly, so a root holding a.txt and
                // sub/b.txt yields a.txt, sub, then b.txt; using disposes the nested iterator if
                // enumeration stops early.
                using (IEnumerator<FileSystemInfo> children = ZipArchiveUtil.AllFilesAndFolders(directories[directoryIndex]).GetEnumerator())
                {
                    while (children.MoveNext())
                    {
                        FileSystemInfo child = children.Current;
                        yield return child;
                    }
                }

                ++directoryIndex;
            }
        }
    }
}
