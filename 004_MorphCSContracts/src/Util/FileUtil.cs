namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Path text constants.
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// The separator of the segments of a path in a cloud storage ("folder/file").
        /// </summary>
        public const string SlashString = "/";
    }
}
