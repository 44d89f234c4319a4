using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.IdentityManagement.Users
{
    /// <summary>
    /// Represents a user account entity info.
    /// </summary>
    public class UserAccountDto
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
        /// General notes attached to a user account.
        /// </summary>
        [JsonProperty("notes")]
        public string Notes { get; set; }

        /// <summary>
        /// User e-mail.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }
        
        /// <summary>
        /// Account state.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter), true)]
        [JsonProperty("userAccountState")]
        public UserAccountStateDto UserAccountState { get; set; }

        /// <summary>
        /// Last successful sign-in time.
        /// </summary>
        [JsonProperty("lastSignin")]
        public DateTime? LastSignin { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating role validity within the current board session. This value indicates
        /// if the is verified to enter a flow or access file system with an access token.
        /// </summary>
        [JsonProperty("isSignatureValid")]
        public bool IsSignatureValid { get; set; }

        /// <summary>
        /// User type.
        /// </summary>
        [JsonProperty("userKind")]
        public UserKindDto UserKind { get; set; }
    }
}
