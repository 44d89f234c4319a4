using System.Collections.Generic;

namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// One folder of a space's public folder: its folders and files, the chain of folders down to it, and the free
    /// space of its drive (the answer of api/v1/space/{spaceid}/browse).
    /// </summary>
    public sealed class SpaceBrowsingResponse
    {
        public string SpaceName { get; set; }

        public string SpaceTitle { get; set; }

        public string WebFilesAccesMode { get; set; }

        public bool IsCurrentFolderHidden { get; set; }

        public List<SpaceFolderItemDto> Folders { get; set; } = new List<SpaceFolderItemDto>();

        public List<SpaceFileItemDto> Files { get; set; } = new List<SpaceFileItemDto>();

        public List<SpaceNavigationItem> NavigationChain { get; set; } = new List<SpaceNavigationItem>();

        public ulong FreeSpaceBytes { get; set; }
    }
}
