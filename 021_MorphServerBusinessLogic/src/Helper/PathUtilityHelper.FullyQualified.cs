using System;
using System.IO;

namespace Morph.Server.BusinessLogic.Helper
{
    public static partial class PathUtilityHelper
    {
        /// <summary>
        /// Whether the path names its place without a current folder or drive (a rooted path of this machine:
        /// "C:\data" or "\\server\share" on Windows, "/data" elsewhere).
        /// </summary>
        public static bool IsPathFullyQualified(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            return Path.IsPathFullyQualified(path);
        }
    }
}
