using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Helpers for files and folders.
    /// </summary>
    public static class FileSystemUtil
    {
        /// <summary>
        /// The extension a compressed (gzip) file gets, e.g. "a.csv" becomes "a.csv.gz".
        /// </summary>
        public const string CompressedFileExtension = ".gz";

        private const int DeleteAttempts = 5;
        private const int DeleteAttemptDelayMilliseconds = 200;

        /// <summary>
        /// The path as the SQLite connection string's data source takes it: the SQLite provider reads a leading
        /// double backslash as an escape, so a network (UNC) path gets its leading backslashes doubled; other paths
        /// are returned unchanged.
        /// </summary>
        public static string EscapeSqliteDatabasePath(string path)
        {
            if (!string.IsNullOrEmpty(path) && path.StartsWith(@"\\") && !path.StartsWith(@"\\\\"))
            {
                return @"\\" + path;
            }

            return path;
        }

        /// <summary>
        /// Checks a file path. With <paramref name="canRead"/> the file must exist and open for reading;
        /// without it only the path is checked (a file that is to be written), which must not name a folder.
        /// </summary>
        public static void CheckFile(string path, bool canRead)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("The file path is empty.", nameof(path));
            }

            string fullPath = Path.GetFullPath(path);
            if (Directory.Exists(fullPath))
            {
                throw new IOException($"The path '{path}' is a folder, not a file.");
            }

            if (!canRead)
            {
                return;
            }

            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException($"The file '{path}' was not found.", path);
            }

            using (new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
            }
        }

        /// <summary>
        /// <see cref="CheckFile"/> for every path; stops at the first that fails.
        /// </summary>
        public static void CheckFiles(IEnumerable<string> paths, bool canRead, CancellationToken cancellationToken)
        {
            if (paths == null)
            {
                throw new ArgumentNullException(nameof(paths));
            }

            foreach (string path in paths)
            {
                cancellationToken.ThrowIfCancellationRequested();
                CheckFile(path, canRead);
            }
        }

        /// <summary>
        /// Fails on the first of the paths at which a file already stands.
        /// </summary>
        public static void CheckFilesNotExists(IEnumerable<string> paths, CancellationToken cancellationToken)
        {
            if (paths == null)
            {
                throw new ArgumentNullException(nameof(paths));
            }

            foreach (string path in paths)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (File.Exists(path))
                {
                    throw new IOException($"The file '{path}' already exists.");
                }
            }
        }

        /// <summary>
        /// Checks a folder path: it must not name a file. A missing folder is created when
        /// <paramref name="allowCreate"/> is set, and otherwise let through (the caller decides).
        /// </summary>
        public static void CheckFolder(string path, bool allowCreate)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("The folder path is empty.", nameof(path));
            }

            string fullPath = Path.GetFullPath(path);
            if (File.Exists(fullPath))
            {
                throw new IOException($"The path '{path}' is a file, not a folder.");
            }

            if (allowCreate && !Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }
        }

        /// <summary>
        /// Opens a file to read it while others may still write or delete it.
        /// </summary>
        public static FileStream OpenFileForImport(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        /// <summary>
        /// True when the file holds no text: no bytes, or only the preamble (byte order mark) of the encoding.
        /// </summary>
        public static bool IsFileEmpty(string path, Encoding encoding)
        {
            long length = new FileInfo(path).Length;
            if (length == 0)
            {
                return true;
            }

            byte[] preamble = (encoding ?? Encoding.UTF8).GetPreamble();
            if (preamble.Length == 0 || length != preamble.Length)
            {
                return false;
            }

            using (FileStream stream = OpenFileForImport(path))
            {
                byte[] head = new byte[preamble.Length];
                int read = stream.Read(head, 0, head.Length);
                return read == preamble.Length && head.AsSpan().SequenceEqual(preamble);
            }
        }

        /// <summary>
        /// True when the last character of the file (in the given encoding) is a line feed or a carriage return.
        /// </summary>
        public static bool IsFileEndsWidthLineBreak(string path, Encoding encoding)
        {
            encoding ??= Encoding.UTF8;
            using (FileStream stream = OpenFileForImport(path))
            {
                // The width of one character unit: 4 for UTF-32, 2 for UTF-16, 1 otherwise.
                int unit = encoding.GetByteCount("\n");
                if (stream.Length < unit)
                {
                    return false;
                }

                stream.Seek(-unit, SeekOrigin.End);
                byte[] last = new byte[unit];
                int read = stream.Read(last, 0, unit);
                if (read != unit)
                {
                    return false;
                }

                string text = encoding.GetString(last);
                return text == "\n" || text == "\r";
            }
        }

        /// <summary>
        /// A random file name (no folder), with the given extension (a leading dot is added when missing).
        /// A unique name is made from a new GUID, any other from a short random name.
        /// </summary>
        public static string GenerateRandomTempFileName(string extension = "", bool unique = false)
        {
            string name = unique ? Guid.NewGuid().ToString("N") : Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            return name + NormalizeExtension(extension);
        }

        /// <summary>
        /// A random file path in the user's temp folder, with the given extension; with <paramref name="unique"/>
        /// no file stands at the path yet. The file is not created.
        /// </summary>
        public static string GetRandomFileName(string extension, bool unique = false)
        {
            return GetRandomTempFileNameInFolder(Path.GetTempPath(), string.Empty, unique, extension);
        }

        /// <summary>
        /// A random file path in the folder, the name starting with the prefix; with
        /// <paramref name="ensureTheFileNameDoesnotExist"/> no file stands at the path yet. The file is not created.
        /// </summary>
        public static string GetRandomTempFileNameInFolder(string folder, string tempFileNamePrefix = "", bool ensureTheFileNameDoesnotExist = false)
        {
            return GetRandomTempFileNameInFolder(folder, tempFileNamePrefix, ensureTheFileNameDoesnotExist, ".tmp");
        }

        private static string GetRandomTempFileNameInFolder(string folder, string prefix, bool ensureNotExists, string extension)
        {
            while (true)
            {
                string path = Path.Combine(folder, (prefix ?? string.Empty) + GenerateRandomTempFileName(extension, true));
                if (!ensureNotExists || (!File.Exists(path) && !Directory.Exists(path)))
                {
                    return path;
                }
            }
        }

        /// <summary>
        /// A temp file path beside the target file (same folder, so that replacing the target is a move on one
        /// volume); the file is not created.
        /// </summary>
        public static string GetTempFileName(string targetFilePath)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(targetFilePath));
            return GetRandomTempFileNameInFolder(folder, "~" + Path.GetFileName(targetFilePath) + ".", true, ".tmp");
        }

        /// <summary>
        /// Creates a new folder with a random name (starting with the prefix) inside the parent folder and returns
        /// its path.
        /// </summary>
        public static string CreateRandomFolder(string parentFolder, string prefix)
        {
            string path = GetRandomTempFileNameInFolder(parentFolder, prefix, true, string.Empty);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Deletes a temp file if it is there. In safe mode a failure to delete is swallowed (a leftover temp
        /// file must not hide the error the caller is handling).
        /// </summary>
        public static void DeleteTempFileIfExists(string path, bool safeMode = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception) when (safeMode)
            {
            }
        }

        /// <summary>
        /// Deletes a file, trying again a few times while it is locked; a missing file is no error.
        /// </summary>
        public static async Task DeleteFileWithSeveralAttemptsAsync(string path, CancellationToken cancellationToken)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                    return;
                }
                catch (IOException) when (attempt < DeleteAttempts)
                {
                }
                catch (UnauthorizedAccessException) when (attempt < DeleteAttempts)
                {
                }

                await Task.Delay(DeleteAttemptDelayMilliseconds, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Puts the temp file in the place of the target file. When the target exists, the option decides:
        /// Overwrite replaces it, Rename puts the temp file under the first free name "name (n).ext" beside it,
        /// HaltProjectExecution fails. Returns the path the file was put at.
        /// </summary>
        public static string ReplaceTargetFileWithTempFile(string targetFullFilePath, string tempFileToReplaceTheTargetFileWith,
            FileExistsOptionWithRename fileExistsOption = FileExistsOptionWithRename.Overwrite, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            string target = ResolveTargetPath(targetFullFilePath, fileExistsOption);
            File.Move(tempFileToReplaceTheTargetFileWith, target, true);
            return target;
        }

        /// <summary>
        /// <see cref="ReplaceTargetFileWithTempFile"/> off the calling thread.
        /// </summary>
        public static Task<string> ReplaceTargetFileWithTempFileAsync(string targetFullFilePath, string tempFileToReplaceTheTargetFileWith,
            FileExistsOptionWithRename fileExistsOption = FileExistsOptionWithRename.Overwrite, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => ReplaceTargetFileWithTempFile(targetFullFilePath, tempFileToReplaceTheTargetFileWith, fileExistsOption, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Writes a file through a temp file beside it: <paramref name="write"/> writes the temp file, which then
        /// takes the place of the target as <see cref="ReplaceTargetFileWithTempFile"/> does. The target is not
        /// touched when writing fails or is cancelled; the temp file is removed.
        /// </summary>
        public static string ExportThroughTempFile(string fileName, FileExistsOptionWithRename fileExistsOption, CancellationToken cancellationToken, Action<string> write)
        {
            CheckFile(fileName, false);
            // The option is checked before the data is written, so a halt costs no export.
            ResolveTargetPath(fileName, fileExistsOption);
            string tempFileName = GetTempFileName(fileName);
            try
            {
                write(tempFileName);
                return ReplaceTargetFileWithTempFile(fileName, tempFileName, fileExistsOption, cancellationToken);
            }
            finally
            {
                DeleteTempFileIfExists(tempFileName, true);
            }
        }

        /// <summary>
        /// Copies or moves a file into the destination folder under its own name; an existing file there is
        /// handled by the option as in <see cref="ReplaceTargetFileWithTempFile"/>. Returns the new path.
        /// </summary>
        public static string CopyMoveFile(string filePath, string destinationFolder, FileCopyMoveMode mode, FileExistsOptionWithRename fileExistsOption)
        {
            CheckFile(filePath, true);
            CheckFolder(destinationFolder, true);
            string target = Path.Combine(destinationFolder, Path.GetFileName(filePath));
            if (string.Equals(Path.GetFullPath(target), Path.GetFullPath(filePath), StringComparison.Ordinal))
            {
                // A file copied or moved onto itself stays as it is.
                return target;
            }

            target = ResolveTargetPath(target, fileExistsOption);
            if (mode == FileCopyMoveMode.Move)
            {
                File.Move(filePath, target, true);
            }
            else
            {
                File.Copy(filePath, target, true);
            }

            return target;
        }

        /// <summary>
        /// Renames a file, or clones it under the new name in the same folder; an existing file of that name is
        /// handled by the option as in <see cref="ReplaceTargetFileWithTempFile"/>. Returns the new path.
        /// </summary>
        public static string RenameCloneFile(string filePath, string newName, FileRenameCloneMode mode, FileExistsOptionWithRename fileExistsOption)
        {
            CheckFile(filePath, true);
            if (string.IsNullOrWhiteSpace(newName) || newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException($"'{newName}' is not a valid file name.", nameof(newName));
            }

            string target = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(filePath)), newName);
            if (string.Equals(Path.GetFullPath(target), Path.GetFullPath(filePath), StringComparison.Ordinal))
            {
                return target;
            }

            target = ResolveTargetPath(target, fileExistsOption);
            if (mode == FileRenameCloneMode.Clone)
            {
                File.Copy(filePath, target, true);
            }
            else
            {
                File.Move(filePath, target, true);
            }

            return target;
        }

        /// <summary>
        /// The extension of the path, or null when the path is empty or not a valid path.
        /// </summary>
        public static string SafeGetExtension(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            try
            {
                return Path.GetExtension(path);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>The file name of the path, or null when the path is empty or not a valid path.</summary>
        public static string SafeGetFileName(this string path) => Safe(path, Path.GetFileName);

        /// <summary>The file name of the path without its extension, or null when the path is empty or not valid.</summary>
        public static string SafeGetFileNameWithoutExtension(string path) => Safe(path, Path.GetFileNameWithoutExtension);

        /// <summary>The folder of the path, or null when the path is empty or not a valid path.</summary>
        public static string SafeGetDirectoryPath(this string path) => Safe(path, Path.GetDirectoryName);

        /// <summary>The length of the file in bytes, or 0 when it is not there or can't be read.</summary>
        public static long SafeGetFileSize(string path)
        {
            try
            {
                var info = new FileInfo(path);
                return info.Exists ? info.Length : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>True for a network path written as \\server\share (or //server/share).</summary>
        public static bool PathIsUNC(string path)
        {
            return !string.IsNullOrEmpty(path)
                && (path.StartsWith(@"\\", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal));
        }

        /// <summary>True when a folder stands at the path.</summary>
        public static bool IsDirectoryPath(string path)
        {
            return !string.IsNullOrEmpty(path) && Directory.Exists(path);
        }

        /// <summary>True for a path that is not rooted (neither a drive, a network path nor a leading separator).</summary>
        public static bool IsRelativePath(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && !Path.IsPathRooted(path) && !PathIsUNC(path);
        }

        /// <summary>
        /// The root of the path: the drive ("C:\"), the share of a network path ("\\server\share"), or "/";
        /// null for an empty, relative or invalid path.
        /// </summary>
        public static string GetDrivePath(string path)
        {
            return Safe(path, p => Path.IsPathRooted(p) ? Path.GetPathRoot(p) : null);
        }

        /// <summary>The kind of drive the path lies on; Unknown when that can't be told.</summary>
        public static DriveType GetDriveType(string path)
        {
            if (PathIsUNC(path))
            {
                return DriveType.Network;
            }

            string root = GetDrivePath(path);
            if (root == null)
            {
                return DriveType.Unknown;
            }

            try
            {
                return new DriveInfo(root).DriveType;
            }
            catch (Exception)
            {
                return DriveType.Unknown;
            }
        }

        /// <summary>
        /// A path in the folder that no file takes yet: prefix + number + extension, counting from 1
        /// ("License_1.key", "License_2.key" ...).
        /// </summary>
        public static string GetUniqueFileNameInFolder(string folder, string prefix, string extension)
        {
            for (int n = 1; ; n++)
            {
                string path = Path.Combine(folder, prefix + n + NormalizeExtension(extension));
                if (!File.Exists(path))
                {
                    return path;
                }
            }
        }

        /// <summary>
        /// Deletes a temp file, trying again a few times while it is locked; a file that can't be deleted in the end
        /// is left behind (a leftover temp file is no error of the caller's work).
        /// </summary>
        public static void DeleteTempFileWithSeveralAttempts(string path, CancellationToken cancellationToken)
        {
            try
            {
                DeleteFileWithSeveralAttemptsAsync(path, cancellationToken).GetAwaiter().GetResult();
            }
            catch (Exception) when (!cancellationToken.IsCancellationRequested)
            {
            }
        }

        /// <summary>Opens the file (or folder) with the program the system has for it, with the given arguments.</summary>
        public static void Launch(string path, string arguments = null)
        {
            var startInfo = new ProcessStartInfo(path) { UseShellExecute = true };
            if (!string.IsNullOrEmpty(arguments))
            {
                startInfo.Arguments = arguments;
            }

            Process.Start(startInfo)?.Dispose();
        }

        /// <summary>Shows the file in the system's file browser (the folder that holds it, the file selected on Windows).</summary>
        public static void ExploreFile(this string path)
        {
            if (OperatingSystem.IsWindows())
            {
                Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + path + "\"") { UseShellExecute = true })?.Dispose();
            }
            else
            {
                Launch(Path.GetDirectoryName(Path.GetFullPath(path)));
            }
        }

        private static string Safe(string path, Func<string, string> get)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            try
            {
                return get(path);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static string ResolveTargetPath(string target, FileExistsOptionWithRename fileExistsOption)
        {
            if (!File.Exists(target))
            {
                return target;
            }

            switch (fileExistsOption)
            {
                case FileExistsOptionWithRename.Overwrite:
                    return target;
                case FileExistsOptionWithRename.Rename:
                    string folder = Path.GetDirectoryName(Path.GetFullPath(target));
                    string name = Path.GetFileNameWithoutExtension(target);
                    string extension = Path.GetExtension(target);
                    for (int n = 1; ; n++)
                    {
                        string candidate = Path.Combine(folder, $"{name} ({n}){extension}");
                        if (!File.Exists(candidate))
                        {
                            return candidate;
                        }
                    }
                default:
                    throw new IOException($"The file '{target}' already exists.");
            }
        }

        private static string NormalizeExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return string.Empty;
            }

            return extension.StartsWith(".") ? extension : "." + extension;
        }
    }
}
