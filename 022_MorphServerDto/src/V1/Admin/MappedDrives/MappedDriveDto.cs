using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.MappedDrives
{
    /// <summary>
    /// A network drive mapped for a worker: its letter and UNC path, its state (with the error of a failed mapping),
    /// whether it is reachable, and the account it is mapped with.
    /// </summary>
    public class MappedDriveDto
    {
        [JsonProperty("drive")]
        public string Drive { get; set; }

        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("uncPath")]
        public string UncPath { get; set; }

        [JsonProperty("driveState")]
        public MappedDriveStateDto DriveState { get; set; }

        [JsonProperty("driveError", NullValueHandling = NullValueHandling.Ignore)]
        public MappedDriveErrorDto DriveError { get; set; }

        /// <summary>Empty when the drive is reachable.</summary>
        [JsonProperty("reachability")]
        public string Reachability { get; set; }

        [JsonProperty("credentials", NullValueHandling = NullValueHandling.Ignore)]
        public MappedDriveCredentialsInfoDto Credentials { get; set; }

        [JsonProperty("windowsAccount")]
        public string WindowsAccount { get; set; }
    }

    public class MappedDriveListResponseDto
    {
        [JsonProperty("values")]
        public MappedDriveDto[] Values { get; set; } = Array.Empty<MappedDriveDto>();
    }

    /// <summary>
    /// Whether a drive is mapped with another account than the worker's, and which (never the password).
    /// </summary>
    public class MappedDriveCredentialsInfoDto
    {
        [JsonProperty("useAnotherAccountCreds")]
        public bool UseAnotherAccountCreds { get; set; }

        [JsonProperty("account")]
        public string Account { get; set; }
    }

    /// <summary>
    /// Maps a drive letter to a UNC path, with the worker's account or with the given account and password.
    /// </summary>
    public class MapDriveRequestDto
    {
        [JsonProperty("drive")]
        public string Drive { get; set; }

        [JsonProperty("uncPath")]
        public string UncPath { get; set; }

        [JsonProperty("useAnotherAccountCreds")]
        public bool UseAnotherAccountCreds { get; set; }

        [JsonProperty("account")]
        public string Account { get; set; }

        [JsonProperty("password")]
        public string? Password { get; set; }
    }
}
