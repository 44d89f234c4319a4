using System;
using System.IO;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// The path forms the server and agent services compare and store folders in. Partial: each path
    /// form its callers name is a member of its own.
    /// </summary>
    public static partial class PathUtilityHelper
    {
        /// <summary>
        /// The path trimmed, with the directory separator of the machine (the backslash of the
        /// Windows servers) in place of both separators, and one trailing separator when asked, else
        /// none; a root ("C:\", "/") keeps its separator. For example "D:/env/" gives "D:\env" there.
        /// </summary>
        public static string NormalizePathBackslash(string path, bool addEndSeparator = false)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            var separator = Path.DirectorySeparatorChar;
            var normalized = path.Trim().Replace(Path.AltDirectorySeparatorChar, separator).Replace('\\', separator);
            var root = Path.GetPathRoot(normalized) ?? string.Empty;
            var trimmed = normalized.Length > root.Length ? normalized.TrimEnd(separator) : normalized;
            if (trimmed.Length < root.Length)
                trimmed = root;
            return addEndSeparator && !trimmed.EndsWith(separator) ? trimmed + separator : trimmed;
        }
    }
}
