using System.ComponentModel;

namespace Morph.DataDrivers.FileManager.Conflicts
{
    /// <summary>
    /// Overwrite is 0, so default(OnUploadedFileExists) means overwrite. Fail and Ask take the next
    /// values, 2 and 3.
    /// </summary>
    public enum OnUploadedFileExists
    {
        /// <summary>
        /// Overwrite. This is the default behavior.
        /// </summary>
        [Description("Always overwrite")]
        Overwrite = 0,

        /// <summary>
        /// skip
        /// </summary>
        [Description("Always skip")]
        Skip,

        /// <summary>
        /// fail
        /// </summary>
        [Description("Fail with an error")]
        Fail,

        /// <summary>
        /// ask
        /// </summary>
        [Description("Ask me what to do")]
        Ask,

        /// <summary>
        /// The upload is stored beside the file it meets, under the first name the folder has free ("report (2).csv").
        /// </summary>
        [Description("Keep both files")]
        Rename,

        /// <summary>
        /// The board file manager names storing under a free name by what it does: both files are kept.
        /// </summary>
        KeepBoth = Rename,

        /// <summary>
        /// The server's public folder names failing by what it does with the existing file.
        /// </summary>
        TreatAsError = Fail
    }
}
