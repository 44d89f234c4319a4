using System;

namespace Morph.Server.Sdk.Model
{
    /// <summary>A search of a space's files by name (POST api/v1/space/{space}/files-search/quick).</summary>
    public class SpaceFilesQuickSearchRequest
    {
        /// <summary>The text the file names are matched against (at least one character).</summary>
        public string LookupString { get; set; }

        /// <summary>The folder searched, with its subfolders ("" for the root).</summary>
        public string FolderPath { get; set; }

        /// <summary>The extensions a file may have, each with its leading dot; null or empty: any.</summary>
        public string[] FileExtensions { get; set; }
    }

    /// <summary>The folders that hold files found by a quick search, each with its files.</summary>
    public class SpaceFilesQuickSearchResponse
    {
        public FoundSpaceFolderItem[] Values { get; set; } = Array.Empty<FoundSpaceFolderItem>();

        /// <summary>True when more results follow the page the search asked for.</summary>
        public bool HasMore { get; set; }
    }

    /// <summary>A folder of a space holding files that a quick search found.</summary>
    public class FoundSpaceFolderItem
    {
        public string Name { get; set; }

        /// <summary>The folder's path in the space, without a trailing separator.</summary>
        public string Path { get; set; }

        public DateTime LastModified { get; set; }

        public FoundSpaceFileItem[] Files { get; set; } = Array.Empty<FoundSpaceFileItem>();
    }

    /// <summary>A file a quick search found.</summary>
    public class FoundSpaceFileItem
    {
        public string Name { get; set; }

        public string Extension { get; set; }

        public long FileSizeBytes { get; set; }

        public DateTime LastModified { get; set; }
    }
}
