namespace Morph.Server.BusinessLogic.Model
{
    /// <summary>
    /// Mapped logical drive
    /// </summary>
    public sealed class MappedLogicalDisk
    {
        /// <summary>
        /// Name as defined in the web page UI. NTFS root path.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Provider name: physical input output path we're mapped to
        /// </summary>
        public string ProviderName { get; set; }
    }
}
