using Morph.Server.Dto.V1.IdentityManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Morph.Server.Dto.V1.AuthProviders
{

    /// <summary>
    /// Authentication provider for the tenant
    /// </summary>
    public sealed class AuthProviderDto
    {
        /// <summary>
        /// Identity Provider ID
        /// </summary>
        public string IdPId {  get; set; }

        /// <summary>
        /// Provider display name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Identity Provider type, one of:
        /// - Local
        /// - Windows
        /// - LDAP
        /// - ActiveDirectory
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public IdPTypeDto IdPType { get; set; }

        /// <summary>
        /// This flag specifies if the idenetity provided is capable to provide security
        /// token that could be used for all subsequent requests. <br />
        /// 
        /// This is useful for Active Directory provider. In this case, the first login API request can be
        /// called with `KeepSignedIn` flag, and in this case Active Directory session token can be acquired<br />
        /// The session token could be used for all subsequent requests<br />
        /// 
        /// This prevent user from re-entering logi/password everytime.
        /// Instead of re-entering credentials - the will be routed 
        /// to Active Directory sign-in endpoint<br />
        /// This sopported only for Windows Authentication (using Session token).
        /// </summary>
        public bool CanKeepLongSession { get; set; }
    }

    /// <summary>
    /// A list of authentication providers allowed for the tenant
    /// </summary>
    public sealed class AuthProvidersDto
    {
        /// <summary>
        /// Values
        /// </summary>
        public AuthProviderDto[] Values { get; set; }
    }
}
