namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// Nothing here checks the format of either path.
    /// </summary>
    public sealed class SpacePageDto
    {
        public string PageRelativePath { get; set; }

        /// <summary>
        /// For api v1 should be compatible with what is used in pages now.
        /// I.e. /1.0/spaceName/pages... type of urls.
        /// </summary>
        public string FrameContentUrl { get; set; }
    }
}
