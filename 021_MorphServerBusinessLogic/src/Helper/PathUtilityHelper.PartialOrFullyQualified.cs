using System;

namespace Morph.Server.BusinessLogic.Helper
{
    public static partial class PathUtilityHelper
    {
        /// <summary>
        /// A folder that may be given either way (a space's uploads folder): a fully qualified path keeps its place
        /// with the separators normalized (NormalizePathBackslash); any other is taken as partial, relative to its
        /// root (NormalizePartialPath).
        /// </summary>
        public static string NormalizePartialOrFullyQualifiedPath(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            return IsPathFullyQualified(path.Trim()) ? NormalizePathBackslash(path) : NormalizePartialPath(path);
        }
    }
}
