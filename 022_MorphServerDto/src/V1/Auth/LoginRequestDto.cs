namespace Morph.Server.Dto.V1.Auth
{
    /// <summary>
    /// Login request DTO
    /// </summary>
    public class LoginRequestDto
    {
        /// <summary>
        /// Request token, it's used to prevent replay attack
        /// The token must be below 32 container length
        /// </summary>
        public string RequestToken { get; set; }

        /// <summary>
        /// A client random number that used to create a unique client key and
        /// it must be different for every request
        /// It must be 32 container long
        /// </summary>
        public string ClientSeed { get; set; }

        /// <summary>
        /// Password encrypted with AES & Key
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// User name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Authentication provider, current providers are:
        /// 1. Internal database
        /// 2. ActiveDirectory
        /// 3. LDAP
        /// </summary>
        public PasswordAuthProviderTypeDto Provider { get; set; }

        /// <summary>
        /// Login will try to call user authentication provider (ex. AD) and if the provider
        /// returns session key, this key will be used for all futher authorizations
        /// <para>
        /// NOTE: This is useful only for synchronous interactive login, when user enters credentials
        /// on the client side and client calls this method
        /// </para>
        /// </summary>
        public bool KeepSignedIn { get; set; }
    }
}
