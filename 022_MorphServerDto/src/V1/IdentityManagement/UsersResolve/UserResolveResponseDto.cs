using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.UsersResolve
{
    /// <summary>
    /// Represents a response for the resolve request of a user account. If a user has been resolved successfully
    /// the ResolvedUserAccount field is populated with the info about the found user account in the shell.
    /// </summary>
    public class UserResolveResponseDto
    {
        /// <summary>
        /// Populated once a user account has been resolved successfully.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ResolvedUserAccountDto ResolvedUserAccount { get; set; }

        /// <summary>
        /// Populated once a user account has not been resolved, but the shell was able to detect a valid external identity and create it's fully qualified name.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ResolvedExtIdentityDto ResolvedExtIdentity { get; set; }
    }
}
