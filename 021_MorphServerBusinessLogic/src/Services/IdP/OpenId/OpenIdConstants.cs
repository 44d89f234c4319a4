/*
 * Holds the claim names read from OpenID tokens.
 */
namespace Morph.Server.BusinessLogic.Services.IdP.OpenId;

public static class OpenIdConstants
{
    public static class Claims
    {
        /// <summary>
        /// sub and aud are the standard JWT subject and audience claims, and nonce is the OpenID
        /// Connect replay value.
        /// </summary>
        public const string UserId = "sub";
        public const string ClientId = "aud";
        public const string Events = "events";
        public const string Nonce = "nonce";
    }
}
