/*
 * Describes a storage location for spaces: type, optional drive and UNC path, handle, title,
 * enabled and availability flags, and mapped-drive state and error.
 */
using Morph.Server.Dto.V1.Admin.MappedDrives;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpaceLocationDto
    {
        public SpaceLocationTypeDto LocationType { get; set; }

        /// <summary>
        /// Format, use D: or D:\
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Drive { get; set; }

        /// <summary>
        /// Format, use \\server\folder.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string UncPath { get; set; }

        public string Handle { get; set; }

        public string Title { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsAvailable { get; set; }

        public MappedDriveStateDto DriveState { get; set; }

        /// <summary>
        /// Like Drive and UncPath, this is left out of the JSON when null instead of being written
        /// as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MappedDriveErrorDto DriveError { get; set; }
    }
}
