using System;
using System.IO;

namespace Morph.Server.BusinessLogic.Helper
{
    public static partial class PathUtilityHelper
    {
        /// <summary>
        /// A path relative to a root, trimmed, in the directory separator of the machine (as
        /// NormalizePathBackslash) and without leading or trailing separators, so that combining it with
        /// the root gives a path under that root: "/a/p.morph" gives "a\p.morph" on the Windows servers.
        /// </summary>
        public static string NormalizePartialPath(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            var separator = Path.DirectorySeparatorChar;
            return path.Trim().Replace(Path.AltDirectorySeparatorChar, separator).Replace('\\', separator).Trim(separator);
        }
    }
}
