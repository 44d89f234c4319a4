using Morph.Server.Dto.V1.CustomApiServer.Environments;

namespace Morph.Server.Dto.V1.CustomApiServer.Project
{
    /// <summary>
    /// Represents response payload for previewing changes to the base folder.
    /// </summary>
    public sealed class PreviewBaseFolderChangeResponseDto
    {
        /// <summary>
        /// Set of compared files, represents the diff.
        /// </summary>
        public FolderCompareItemDto[]? ChangedFiles { get; set; }

        /// <summary>
        /// Configuration errors.
        /// </summary>
        public ConfigurationErrorDto[] ConfigurationErrors { get; set; } = new ConfigurationErrorDto[0];

        /// <summary>
        /// Set of endpoins that base folder is whitelisted for after the change if any.
        /// </summary>
        public BaseFolderSharingDto[] BaseFolderSharing { get; set; } = new BaseFolderSharingDto[0];
    }
}
