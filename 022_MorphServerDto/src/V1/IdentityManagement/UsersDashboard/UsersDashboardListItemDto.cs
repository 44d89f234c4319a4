/*
 * One user row on the users dashboard: id, names, email, account state, last sign-in, signature
 * validity and the server-wide permission configuration, all under explicit camelCase JSON keys.
 */
using Morph.Server.Dto.V1.IdentityManagement.UserPermissionsConfiguration;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.IdentityManagement.UsersDashboard;

public class UsersDashboardListItemDto
{
    [JsonProperty("userId")]
    public string UserId { get; set; }

    [JsonProperty("userName")]
    public string UserName { get; set; }

    [JsonProperty("fullName")]
    public string FullName { get; set; }

    [JsonProperty("email")]
    public string Email { get; set; }

    /// <summary>
    /// Written as a camel-cased enum name rather than a number.
    /// </summary>
    [JsonProperty("userAccountState")]
    [JsonConverter(typeof(StringEnumConverter), true)]
    public UserAccountStateDto UserAccountState { get; set; }

    /// <summary>
    /// The JSON key is "lastSignin" with a lower-case i, unlike the LastSignIn properties
    /// elsewhere, so clients must use this exact spelling.
    /// </summary>
    [JsonProperty("lastSignin")]
    public DateTime? LastSignin { get; set; }

    [JsonProperty("isSignatureValid")]
    public bool IsSignatureValid { get; set; }

    [JsonProperty("permissionsConfiguration")]
    public UserPermissionsConfigurationDto PermissionsConfiguration { get; set; }
}
