/*
 * State of a user's local identity: login state, password and lockout times, the bad logon count,
 * and the last successful and failed sign-ins.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.IdentityManagement.InternalIdentity;

public class UserInternalIdentityDto
{
    public string UserId { get; set; }
    /// <summary>
    /// Written as a camel-cased enum name, not a number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), true)]
    public UserLoginStateDto  UserLoginState { get; set; }
    public DateTime? LastPasswordSet { get; set; }
    public UserAccountRefDto? LastPasswordSetBy { get; set; }
    public DateTime? AccountLockoutTime { get; set; }
    public int BadLogonCount { get; set; }
    public DateTime? LastSignIn { get; set; }
    public DateTime? LastFailedSignInAttempt { get; set; }
    /// <summary>
    /// Only this member has an explicit JSON key; the others use the serializer's default naming.
    /// </summary>
    [JsonProperty("isSignatureValid")]
    public bool IsSignatureValid { get; set; }
}
