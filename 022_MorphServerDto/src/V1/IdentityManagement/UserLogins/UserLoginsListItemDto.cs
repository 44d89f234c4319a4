/*
 * One login of a user: its id, qualified name, provider definition, state, last sign-in, notes and
 * a signature validity flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.IdentityManagement.UserLogins;
public class UserLoginsListItemDto
{
    public string UserLoginId { get; set; }
    public string FullyQualifiedName { get; set; }
    public IdPDefinitionDto IdPDefinition { get; set; }
    /// <summary>
    /// Read and written as a camel-cased enum name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), true)]
    public UserLoginStateDto UserLoginState { get; set; }
    public DateTime? LastSignIn {get;set;}
    public string Notes { get; set; }
    [JsonProperty("isSignatureValid")]
    public bool IsSignatureValid { get; set; }
}
