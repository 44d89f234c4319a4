/*
 * Binds the DecodedUrl property of a JSON response to a string.
 */
using Newtonsoft.Json;

namespace Morph.DataDrivers.SharePoint.Dto;

public class SharePointDecodedUrl
{
    [JsonProperty("DecodedUrl")]
    public string DecodedUrl { get; set; }
}
