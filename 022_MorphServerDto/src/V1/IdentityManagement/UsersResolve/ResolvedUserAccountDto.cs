using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.UsersResolve
{
    /// <summary>
    /// Represents user account info as part of the UserResolveResponseDto message type.
    /// </summary>
    public sealed class ResolvedUserAccountDto
    {
        /// <summary>
        /// Shell unique user guid.
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; }

        /// <summary>
        /// Shell username.
        /// </summary>
        [JsonProperty("userName")]
        public string UserName { get; set; }

        /// <summary>
        /// User's full name.
        /// </summary>
        [JsonProperty("fullName")]
        public string FullName { get; set; }

        /// <summary>
        /// User e-mail.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
