/*
 * Token endpoint response from the authorization-code grant. IdTokenJwt is excluded from JSON and
 * is set by GetUserTokensAsync once the ID token passes validation.
 */
using System.IdentityModel.Tokens.Jwt;
using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId
{
    public class OpenIdUserTokens
    {
        [JsonProperty("access_token")] public string AccessToken { get; set; }
        [JsonProperty("refresh_token")] public string RefreshToken { get; set; }
        [JsonProperty("id_token")] public string IdToken { get; set; }

        [JsonIgnore] public JwtSecurityToken? IdTokenJwt { get; set; }
    }
}
