using System.ComponentModel;

namespace Morph.DataDrivers.FileManager.Conflicts
{
    /// <summary>
    /// Ask is pinned to 0, so the default value means ask rather than fail.
    /// </summary>
    public enum OnDeletedFileNotFound
    {
        /// <summary>
        /// Ask user what to do with the missing file (some more specific options here)
        /// </summary>
        [Description("Ask me what to do")]
        Ask = 0,

        /// <summary>
        /// Fail with error
        /// </summary>
        [Description("Fail with an error")]
        Fail,

        /// <summary>
        /// Pass over the missing file and go on.
        /// </summary>
        [Description("Ignore")]
        Ignore,

        /// <summary>
        /// The server's public folder names failing by what it does with the missing file.
        /// </summary>
        TreatAsError = Fail
    }
}
