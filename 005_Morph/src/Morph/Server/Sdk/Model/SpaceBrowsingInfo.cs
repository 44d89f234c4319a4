using System;
using System.Collections.Generic;

namespace Morph.Server.Sdk.Model
{
    public class SpaceFileInfo
    {
        public string Name { get; set; }

        /// <summary>The extension as the server gives it (with its dot).</summary>
        public string Extension { get; set; }

        public long FileSizeBytes { get; set; }

        public DateTime LastModified { get; set; }

        /// <summary>Unix milliseconds of the last change, when the server gives it.</summary>
        public long LastModifiedTimestamp { get; set; }

        public bool IsHidden { get; set; }
    }

    public class SpaceFolderInfo
    {
        public string Name { get; set; }

        public DateTime LastModified { get; set; }

        public bool IsHidden { get; set; }
    }

    /// <summary>One folder of a space's files (GET space/{space}/browse/{path}).</summary>
    public class SpaceBrowsingInfo
    {
        public string SpaceName { get; set; }

        public long FreeSpaceBytes { get; set; }

        public List<SpaceFileInfo> Files { get; set; } = new List<SpaceFileInfo>();

        public List<SpaceFolderInfo> Folders { get; set; } = new List<SpaceFolderInfo>();
    }
}
