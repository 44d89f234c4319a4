namespace Morph.Server.Dto.V1.CustomApiServer.Environments
{
    /// <summary>
    /// Wraps the name of the space that projects have access to in addition to the base folder.
    /// </summary>
    public sealed class BaseFolderSharingDto
    {
        /// <summary>
        /// Gets or sets the name of the space.
        /// </summary>
        public string SpaceName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseFolderSharingDto"/> class.
        /// </summary>
        public BaseFolderSharingDto()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseFolderSharingDto"/> class.
        /// </summary>
        /// <param name="spaceName">Name of the space.</param>
        public BaseFolderSharingDto(string spaceName)
        {
            // Stored as given, with no null check.
            SpaceName = spaceName;
        }
    }
}
