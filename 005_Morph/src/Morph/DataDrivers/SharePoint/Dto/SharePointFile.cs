/*
 * Newtonsoft.Json fills this class from a SharePoint file JSON object, and every property is
 * nullable or a reference, so fields missing from the response stay null. SharePointItem holds it
 * as File, where any non-null value makes IsFile true.
 */
namespace Morph.DataDrivers.SharePoint.Dto
{
    using Newtonsoft.Json;
    using System;

    public class SharePointFile
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("ServerRelativeUrl")]
        public string ServerRelativeUrl { get; set; }

        [JsonProperty("UniqueId")]
        public Guid? UniqueId { get; set; }

        /// <summary>
        /// SP Length is int64.
        /// </summary>
        [JsonProperty("Length")]
        public long? Length { get; set; }

        [JsonProperty("TimeCreated")]
        public DateTimeOffset? TimeCreated { get; set; }

        [JsonProperty("TimeLastModified")]
        public DateTimeOffset? TimeLastModified { get; set; }

        /// <summary>
        /// Author and ModifiedBy keep the short SharePointUserReference shape, not a full user.
        /// </summary>
        [JsonProperty("Author")]
        public SharePointUserReference Author { get; set; }

        [JsonProperty("ModifiedBy")]
        public SharePointUserReference ModifiedBy { get; set; }
    }
}
