/*
 * Newtonsoft.Json fills this from a SharePoint folder object; SharePointItem holds it as Folder,
 * where non-null makes IsFolder true.
 */
namespace Morph.DataDrivers.SharePoint.Dto
{
    using Newtonsoft.Json;
    using System;

    public class SharePointFolder
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("ServerRelativeUrl")]
        public string ServerRelativeUrl { get; set; }

        [JsonProperty("UniqueId")]
        public Guid? UniqueId { get; set; }

        /// <summary>
        /// Nullable, so a missing count stays null rather than reading as zero items.
        /// </summary>
        [JsonProperty("ItemCount")]
        public int? ItemCount { get; set; }

        [JsonProperty("TimeCreated")]
        public DateTimeOffset? TimeCreated { get; set; }

        [JsonProperty("TimeLastModified")]
        public DateTimeOffset? TimeLastModified { get; set; }
    }
}
