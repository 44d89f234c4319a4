using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// Endpoint Authentication DTO
    /// </summary>
    public sealed class EndpointAuthenticationDto
    {
        /// <summary>
        /// Authentication type
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public EndpointAuthenticationTypeDto AuthenticationType { get; set; }

        /// <summary>
        /// Element name. This is filled depending on `ValueEnumeratedFromHeaderOrQueryString`
        /// endpoint type
        /// </summary>
        public string? ElementName { get; set; }

        /// <summary>
        /// Element value. This is filled depending on `ValueEnumeratedFromHeaderOrQueryString`
        /// endpoint type
        /// </summary>
        public string? ElementValue { get; set; }
    }
}
