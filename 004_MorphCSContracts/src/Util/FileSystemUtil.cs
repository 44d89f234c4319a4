namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Helpers for files and folders.
    /// </summary>
    public static class FileSystemUtil
    {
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
    }
}
