using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.IdentityManagement
{
    /// <summary>
    /// Reference to a role. The enum members below are sent as camelCase names because of the
    /// StringEnumConverter camelCaseText flag.
    /// </summary>
    public sealed class RoleRefDto
    {
        /// <summary>
        /// Role Id.
        /// </summary>
        public string RoleId { get; set; }
        
        /// <summary>
        /// Role name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The true argument turns on camelCase text, so renaming an enum member changes the wire
        /// value.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter),  true )]
        public RoleTypeDto RoleType { get; set; }

        [JsonConverter(typeof(StringEnumConverter),  true )]
        public RoleKindDto RoleKind { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating role validity within the current board session. This value indicates
        /// if the role does not require an additional authentication to obtain element access. A non valid flag 
        /// mean that the user still requires an additional authentication to enter a flow or access file system
        /// with the access token. 
        /// </summary>
        [JsonProperty("isSignatureValid")]
        public bool IsSignatureValid { get; set; }
    }
}
