// Stand-in for the Google.Apis.Drive.v3 package (not served by NuGet): the Drive v3 resources and data the
// drivers use, on the served Google.Apis core (BaseClientService, ClientServiceRequest, ResumableUpload,
// MediaDownloader), which sends the requests to the Drive REST API for real. Only the members called.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Google.Apis.Drive.v3.Data
{
    public class User
    {
        [JsonProperty("displayName")] public virtual string DisplayName { get; set; }
        [JsonProperty("emailAddress")] public virtual string EmailAddress { get; set; }
        [JsonProperty("permissionId")] public virtual string PermissionId { get; set; }
        public virtual string ETag { get; set; }
    }

    public class About : Google.Apis.Requests.IDirectResponseSchema
    {
        [JsonProperty("user")] public virtual User User { get; set; }
        public virtual string ETag { get; set; }
    }

    public class File : Google.Apis.Requests.IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("mimeType")] public virtual string MimeType { get; set; }
        [JsonProperty("parents")] public virtual IList<string> Parents { get; set; }
        [JsonProperty("trashed")] public virtual bool? Trashed { get; set; }
        [JsonProperty("size")] public virtual long? Size { get; set; }
        [JsonProperty("fileExtension")] public virtual string FileExtension { get; set; }
        [JsonProperty("description")] public virtual string Description { get; set; }
        [JsonProperty("driveId")] public virtual string DriveId { get; set; }
        [JsonProperty("shortcutDetails")] public virtual ShortcutDetailsData ShortcutDetails { get; set; }

        [JsonProperty("createdTime")] public virtual string CreatedTimeRaw { get; set; }
        [JsonProperty("modifiedTime")] public virtual string ModifiedTimeRaw { get; set; }

        [JsonIgnore]
        public virtual DateTimeOffset? CreatedTimeDateTimeOffset
        {
            get => ParseTime(CreatedTimeRaw);
            set => CreatedTimeRaw = FormatTime(value);
        }

        [JsonIgnore]
        public virtual DateTimeOffset? ModifiedTimeDateTimeOffset
        {
            get => ParseTime(ModifiedTimeRaw);
            set => ModifiedTimeRaw = FormatTime(value);
        }

        public virtual string ETag { get; set; }

        private static DateTimeOffset? ParseTime(string raw) =>
            DateTimeOffset.TryParse(raw, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var value) ? value : (DateTimeOffset?)null;

        private static string FormatTime(DateTimeOffset? value) =>
            value?.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);

        public class ShortcutDetailsData
        {
            [JsonProperty("targetId")] public virtual string TargetId { get; set; }
            [JsonProperty("targetMimeType")] public virtual string TargetMimeType { get; set; }
        }
    }

    public class FileList : Google.Apis.Requests.IDirectResponseSchema
    {
        [JsonProperty("files")] public virtual IList<File> Files { get; set; } = new List<File>();
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        public virtual string ETag { get; set; }
    }

    public class Drive : Google.Apis.Requests.IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        public virtual string ETag { get; set; }
    }

    public class DriveList : Google.Apis.Requests.IDirectResponseSchema
    {
        [JsonProperty("drives")] public virtual IList<Drive> Drives { get; set; } = new List<Drive>();
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        public virtual string ETag { get; set; }
    }

    public class Revision : Google.Apis.Requests.IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("mimeType")] public virtual string MimeType { get; set; }
        [JsonProperty("size")] public virtual long? Size { get; set; }
        [JsonProperty("modifiedTime")] public virtual string ModifiedTimeRaw { get; set; }
        public virtual string ETag { get; set; }
    }

    public class RevisionList : Google.Apis.Requests.IDirectResponseSchema
    {
        [JsonProperty("revisions")] public virtual IList<Revision> Revisions { get; set; } = new List<Revision>();
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        public virtual string ETag { get; set; }
    }
}
