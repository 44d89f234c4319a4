/*
 * Describes one upload slot: its names, optional count and size limits, the files placed in it and
 * the allowed extensions.
 */
using System.Collections.Generic;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model
{
    public class FileUploadSlot
    {
        public string Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public string ParameterName { get; set; } = string.Empty;

        /// <summary>
        /// Each limit is nullable, and null means no value was supplied.
        /// </summary>
        public int? MinFileCount { get; set; }

        public int? MaxFileCount { get; set; }

        public int? MaxFileSizeKB { get; set; }

        public Dictionary<string, UploadedFile> Files { get; set; } = new Dictionary<string, UploadedFile>();
        public List<string> AllowedExtensions { get; set; } = new List<string>();
    }
}
