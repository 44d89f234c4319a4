/*
 * Maps the issuer and the four endpoint fields of an OpenID Connect discovery document onto
 * properties. Required.Always makes Newtonsoft.Json throw during deserialization if any of these
 * keys is missing or null.
 */
using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId;

public class OpenIdWellKnownValues
{
    [JsonProperty("issuer", Required = Required.Always)]
    public string Issuer { get; set; }
    
    [JsonProperty("authorization_endpoint", Required = Required.Always)]
    public string AuthorizationEndpoint { get; set; }
    
    [JsonProperty("token_endpoint", Required = Required.Always)]
    public string TokenEndpoint { get; set; }
    
    [JsonProperty("userinfo_endpoint", Required = Required.Always)]
    public string UserInfoEndpoint { get; set; }
    
    /// <summary>
    /// URL of the provider's JSON Web Key Set, which holds the keys used to verify token
    /// signatures.
    /// </summary>
    [JsonProperty("jwks_uri", Required = Required.Always)]
    public string JwksUri { get; set; }
}
