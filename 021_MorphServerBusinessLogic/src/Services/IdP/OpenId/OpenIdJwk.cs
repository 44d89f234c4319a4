using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId
{
    /// <summary>
    /// Represents the json response from type of uri: {IdP}.well-known/openid-configuration/jwks
    /// https://connect2id.com/learn/jwk#jwk-responses
    /// </summary>
    public class OpenIdJwk
    {

        /// <summary>
        /// Key id and type are mandatory; deserialization fails if either is missing.
        /// </summary>
        [JsonProperty("kid", Required = Required.Always)]
        // ReSharper disable once InconsistentNaming
        public string KeyId { get; set; }

        [JsonProperty("kty", Required = Required.Always)]
        public string KeyType { get; set; }

        [JsonProperty("alg")]
        public string Algorithm { get; set; }

        [JsonProperty("use")]
        public string Use { get; set; }

        /// <summary>
        /// Modulus and exponent apply to RSA keys only and are null for other key types.
        /// </summary>
        [JsonProperty("n")]
        public string Modulus { get; set; }

        [JsonProperty("e")]
        public string Exponent { get; set; }
    }
}
