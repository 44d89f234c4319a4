/*
 * Request to delete a folder, with an optional flag for the not-found case.
 */
namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class FolderDeleteRequestDto
    {
        public string FolderPath { get; set; }

        public bool? FailIfNotFound { get; set; }
    }
}
