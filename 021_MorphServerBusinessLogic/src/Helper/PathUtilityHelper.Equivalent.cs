using System;

namespace Morph.Server.BusinessLogic.Helper
{
    public static partial class PathUtilityHelper
    {
        /// <summary>
        /// Whether two paths name the same folder: equal in their NormalizePathBackslash form (either
        /// separator, no trailing one), without regard to case where the file system has none (Windows).
        /// </summary>
        public static bool ArePathsEquivalent(string path1, string path2)
        {
            var comparison = OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return string.Equals(NormalizePathBackslash(path1), NormalizePathBackslash(path2), comparison);
        }
    }
}
