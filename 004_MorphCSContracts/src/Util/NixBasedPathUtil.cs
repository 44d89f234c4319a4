using System;
using System.Collections.Generic;
using System.IO;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Helpers for "/"-separated paths (remote and cloud storages, server spaces), whatever the local
    /// platform's separator is. A trailing delimiter does not make an extra segment: "a/b/" names "b".
    /// </summary>
    public static class NixBasedPathUtil
    {
        public const string DELIMITER = "/";

        private const char DelimiterChar = '/';

        /// <summary>
        /// Normalizes a path: backslashes become "/", surrounding spaces and one leading and one trailing
        /// delimiter are removed, then the delimiters asked for are added. A path made only of delimiters
        /// ("//") is returned as it is. An empty path gives "" when it may be empty, else "/".
        /// trimLeadingSlashesIfNonDevice removes all leading delimiters first (so "//a" gives "a" and "//" the
        /// root), unless the path is a device path ("\\.\..." or "\\?\..."). Without allowSimpleRoot a path
        /// that comes out as the bare root "/" gives "" instead.
        /// </summary>
        public static string PreparePath(string path, bool addEndSeparator = false, bool addStartSlash = false, bool pathCanBeEmpty = false,
            bool trimLeadingSlashesIfNonDevice = false, bool allowSimpleRoot = true)
        {
            var p = (path ?? string.Empty).Replace('\\', DelimiterChar).Trim();
            if (trimLeadingSlashesIfNonDevice && !IsDevicePath(p))
                p = p.TrimStart(DelimiterChar);
            var result = PrepareTrimmed(p, addEndSeparator, addStartSlash, pathCanBeEmpty);
            return !allowSimpleRoot && result == DELIMITER ? string.Empty : result;
        }

        /// <summary>
        /// A Windows device path once backslashes are delimiters: "//./..." or "//?/...".
        /// </summary>
        private static bool IsDevicePath(string p) =>
            p.StartsWith("//./", StringComparison.Ordinal) || p.StartsWith("//?/", StringComparison.Ordinal);

        private static string PrepareTrimmed(string p, bool addEndSeparator, bool addStartSlash, bool pathCanBeEmpty)
        {
            if (p.Length > 1 && p.Trim(DelimiterChar).Length == 0)
                return p;
            if (p.StartsWith(DELIMITER, StringComparison.Ordinal))
                p = p.Substring(1);
            if (p.EndsWith(DELIMITER, StringComparison.Ordinal))
                p = p.Substring(0, p.Length - 1);
            if (p.Length > 0)
            {
                if (addStartSlash)
                    p = DELIMITER + p;
                return addEndSeparator ? p + DELIMITER : p;
            }
            return pathCanBeEmpty ? string.Empty : DELIMITER;
        }

        /// <summary>
        /// Joins a folder path and a name with one delimiter: ("/a/", "/b") gives "/a/b", ("/", "b") gives "/b".
        /// An empty side gives the other one.
        /// </summary>
        public static string Combine(string folderPath, string name)
        {
            if (string.IsNullOrEmpty(folderPath))
                return name ?? string.Empty;
            if (string.IsNullOrEmpty(name))
                return folderPath;
            return folderPath.TrimEnd(DelimiterChar) + DELIMITER + name.TrimStart(DelimiterChar);
        }

        /// <summary>
        /// Splits a path into its parent folder and its last segment: "/a/b.txt" gives ("/a", "b.txt"),
        /// "/b.txt" gives ("/", "b.txt"), "b.txt" gives ("", "b.txt"), "a/b/" gives ("a", "b") and "/" gives ("/", "").
        /// </summary>
        public static (string, string) SplitPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return (string.Empty, string.Empty);
            var trimmed = path.TrimEnd(DelimiterChar);
            if (trimmed.Length == 0)
                return (DELIMITER, string.Empty);
            var index = trimmed.LastIndexOf(DelimiterChar);
            if (index < 0)
                return (string.Empty, trimmed);
            var folder = index == 0 ? DELIMITER : trimmed.Substring(0, index);
            return (folder, trimmed.Substring(index + 1));
        }

        /// <summary>
        /// The parent folder of a path ("/a/b" gives "/a", "/a" gives "/", "a" gives ""); null for an empty
        /// path and for the root "/", which have no parent.
        /// </summary>
        public static string GetParentFolderPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Trim(DelimiterChar).Length == 0)
                return null;
            return SplitPath(path).Item1;
        }

        /// <summary>
        /// The last segment of a path, with its extension: "/a/b.txt" gives "b.txt", "/a/b/" gives "b".
        /// </summary>
        public static string GetFileNameWithExtension(string path) => SplitPath(path).Item2;

        /// <summary>
        /// The last segment of a path without its extension (from the last "."): "/a/b.tar.gz" gives "b.tar".
        /// </summary>
        public static string GetFileNameWithoutExtension(string path)
        {
            var name = GetFileNameWithExtension(path);
            var dot = name.LastIndexOf('.');
            return dot < 0 ? name : name.Substring(0, dot);
        }

        /// <summary>
        /// The name without the given extension; the extension may come with or without its leading ".".
        /// A name that does not end with that extension is returned whole.
        /// </summary>
        public static string GetFileNameWithoutExtension(string name, string extension)
        {
            name ??= string.Empty;
            if (string.IsNullOrEmpty(extension))
                return name;
            var suffix = extension.StartsWith(".", StringComparison.Ordinal) ? extension : "." + extension;
            return name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) && name.Length > suffix.Length
                ? name.Substring(0, name.Length - suffix.Length)
                : name;
        }

        /// <summary>
        /// The extension of the last segment with its leading "." ("b.txt" gives ".txt"); "" when it has none.
        /// </summary>
        public static string GetFileExtension(string path)
        {
            var name = GetFileNameWithExtension(path);
            var dot = name.LastIndexOf('.');
            return dot < 0 ? string.Empty : name.Substring(dot);
        }

        /// <summary>
        /// The extension of the last segment without its leading "." ("b.txt" gives "txt"); "" when it has none.
        /// </summary>
        public static string GetFileExtensionWithoutDot(string path) => GetFileExtension(path).TrimStart('.');

        /// <summary>
        /// The name of the folder a path points to, its last segment ("/a/b/" gives "b"). Backslashes count as
        /// delimiters here, because the folder may be a local one.
        /// </summary>
        public static string GetFolderName(string folderPath) =>
            GetFileNameWithExtension((folderPath ?? string.Empty).Replace('\\', DelimiterChar));

        /// <summary>
        /// The path of <paramref name="path"/> relative to <paramref name="relativeTo"/>, with "/" delimiters.
        /// </summary>
        public static string GetRelativePath(string path, string relativeTo) =>
            Path.GetRelativePath(relativeTo, path).Replace('\\', DelimiterChar);

        /// <summary>
        /// Whether the path is a local file-system one rather than a "/"-separated storage path: a drive path
        /// ("C:\..." or "C:/...") or a network share ("\\server\...").
        /// </summary>
        public static bool IsLocalPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            if (path.StartsWith(@"\\", StringComparison.Ordinal))
                return true;
            return path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == DelimiterChar);
        }

        /// <summary>
        /// The folders from the path up to its root, each with its full path and its name: "/a/b" gives
        /// ("/a/b", "b"), ("/a", "a"), ("/", ""). The root's name is empty.
        /// </summary>
        public static IEnumerable<(string fullPath, string folderName)> GetNavigationChain(string path)
        {
            var chain = new List<(string fullPath, string folderName)>();
            var current = (path ?? string.Empty).TrimEnd(DelimiterChar);
            if (current.Length == 0 && !string.IsNullOrEmpty(path))
                current = DELIMITER;
            while (current.Length > 0)
            {
                if (current == DELIMITER)
                {
                    chain.Add((DELIMITER, string.Empty));
                    break;
                }
                var (parent, name) = SplitPath(current);
                chain.Add((current, name));
                current = parent;
            }
            return chain;
        }
    }
}
