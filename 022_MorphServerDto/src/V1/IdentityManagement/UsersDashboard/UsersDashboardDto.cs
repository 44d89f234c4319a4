/*
 * Defines JSON shapes for a page of the users dashboard: a Values array with a HasMore flag, and
 * an identity entry holding a provider id, provider type and fully qualified name.
 */
using Morph.Server.Dto.V1.IdentityManagement.Users;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.UsersDashboard
{
    public class UsersDashboardDto
    {
        [JsonProperty("values")]
        public UsersDashboardListItemDto[] Values { get; set; }

        [JsonProperty("hasMore")]
        public bool HasMore { get; set; }
    }

    public class UsersDashboardIdentitiesItemDto
    {
        [JsonProperty("idPId")]
        public string IdPId { get; set; }

        /// <summary>
        /// Provider type is a plain string here, unlike the enum in IdPDefinitionDto.
        /// </summary>
        [JsonProperty("idPType")]
        public string IdPType { get; set; }

        [JsonProperty("fullyQualifiedName")]
        public string FullyQualifiedName { get; set; }
    }
}
