using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.IdentityManagement.UsersResolve
{
    /// <summary>
    /// Represents a response for the user identity auto-suggest case (autocomplete).
    /// </summary>
    public sealed class UserAutoSuggestItemDto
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

    /// <summary>
    /// Combines a list of UserAutoSuggestItemDto items along the full data availability flag.
    /// </summary>
    public class UserAutoSuggestResponseDto
    {
        /// <summary>
        /// Available users list.
        /// </summary>
        public UserAutoSuggestItemDto[] Values { get; set; }
        
        /// <summary>
        /// Flag indicating that the Values do not containd full data set and a larger data set is ready.
        /// </summary>
        public bool HasMore { get; set; }
    }
}
