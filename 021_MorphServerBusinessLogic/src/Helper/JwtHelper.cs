/*
 * Reads a claim value from a parsed JWT by claim type; when several claims share the type, the
 * first one wins. A missing claim and an empty value are both treated as absent. Callers can get
 * the result as an F# option, as a nullable string, or as a value that throws
 * IdPExtClaimMissingException when absent.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts; 
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;

namespace Morph.Server.BusinessLogic.Helper
{
    public static class JwtHelper
    {
        /// <summary>
        /// Get claim from JWT
        /// </summary>
        public static FSharpOption<string> GetClaimOption(this JwtSecurityToken token, string claim) {
            var s = token.Claims.FirstOrDefault(c => c.Type == claim)?.Value;
            // An empty string becomes None, so "" is never returned by any of the three methods.
            return s is not { Length: > 0 }
                ? FSharpOption<string>.None
                : s;
        }

        public static string? GetClaimOrNull(this JwtSecurityToken token, string claim) {
            return token.GetClaimOption(claim).AsNullableString();
        }
        
        public static string GetClaimOrThrow(this JwtSecurityToken token, string claim) {
            return token.GetClaimOrNull(claim) ?? throw IdPExtClaimMissingException.FromClaimName(claim);
        }
    }
}
