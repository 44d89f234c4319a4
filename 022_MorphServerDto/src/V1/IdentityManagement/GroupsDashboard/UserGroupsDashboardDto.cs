/*
 * Group dashboard listing: rows go in "values", and a "hasMore" flag signals further results.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.GroupsDashboard;

public class UserGroupsDashboardDto
{
    [JsonProperty("values")]
    public UserGroupsDashboardListItemDto[] Values { get; set; }

    [JsonProperty("hasMore")]
    public bool HasMore { get; set; }
}
