using System.Collections.Generic;
using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId
{
    /// <summary>
    /// Represents the json response from type of uri: {IdP}.well-known/openid-configuration
    /// </summary>
    public class OpenIdJwkSet
    {
        /// <summary>
        /// A document without "keys" fails to deserialize instead of giving a null list.
        /// </summary>
        [JsonProperty("keys", Required = Required.Always)]
        public List<OpenIdJwk> Keys { get; set; }
    }
}
