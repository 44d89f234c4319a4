/*
 * Newtonsoft.Json fills these nullable fields from a SharePoint user object; SharePointFile and
 * SharePointItem use it for author and editor fields.
 */
namespace Morph.DataDrivers.SharePoint.Dto
{
    using Newtonsoft.Json;

    /// <summary>
    /// Abbreviated user DTO.
    /// </summary>
    public class SharePointUserReference
    {
        [JsonProperty("Id")]
        public int? Id { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("LoginName")]
        public string LoginName { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }
    }
}
