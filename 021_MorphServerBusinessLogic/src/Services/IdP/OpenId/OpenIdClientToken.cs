/*
 * Token response from the client-credentials grant. AccessTokenJwt is not part of the JSON;
 * GetClientTokenAsync fills it after validation.
 */
using System.IdentityModel.Tokens.Jwt;
using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId
{
    public class OpenIdClientToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonIgnore]
        public JwtSecurityToken? AccessTokenJwt { get; set; }
    }
}
