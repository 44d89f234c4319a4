namespace Morph.Server.Dto.V1.FilePicker
{
    /// <summary>
    /// Entity types.
    /// </summary>
    public static class EntityType
    {
        /// <summary>
        /// A file.
        /// </summary>
        public static readonly string File = "file";

        /// <summary>
        /// Folder.
        /// </summary>
        public static readonly string Directory = "directory";

        /// <summary>
        /// Drive.
        /// </summary>
        public static readonly string Drive = "drive";
    }
}
