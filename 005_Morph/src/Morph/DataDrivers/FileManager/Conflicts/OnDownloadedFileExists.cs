using System.ComponentModel;

namespace Morph.DataDrivers.FileManager.Conflicts
{
    /// <summary>
    /// Overwrite is pinned to 0 and is the default. Ask is also the default argument of
    /// IFileTaskBuilder.DownloadFiles.
    /// </summary>
    public enum OnDownloadedFileExists
    {
        /// <summary>
        /// Overwrite. This is the default behavior.
        /// </summary>
        [Description("Always overwrite")] Overwrite = 0,

        /// <summary>
        /// skip
        /// </summary>
        [Description("Always skip")] Skip,

        /// <summary>
        /// ask
        /// </summary>
        [Description("Ask me what to do")] Ask
    }
}
