/*
 * Extension methods that narrow an IIdentity or ClaimsPrincipal to the server's own identity
 * types. Most of them accept an identity only when it is authenticated.
 */
using System;
using System.Security.Claims;
using System.Security.Principal;
using Morph.Server.FSLogic.Models.UserIdentities;

namespace Morph.Server.BusinessLogic.Services.Auth
{
    public static class IdentityHelper
    {
        public static string GetUserName(this IIdentity identity, System.Net.IPAddress ipAddress)
        {
            return GetUserName(identity, ipAddress.ToString());
        }

        /// <summary>
        /// Only an authenticated MorphUserIdentityBase yields its Name. Any other identity type, or
        /// an unauthenticated one, gets the fallback, which for the overload above is the IP
        /// address as a string.
        /// </summary>
        public static string GetUserName(this IIdentity identity, string anonymousUserName)
        {
            if (identity is MorphUserIdentityBase claimsIdentity && claimsIdentity.IsAuthenticated)
            {
                return claimsIdentity.Name;
            }
            return anonymousUserName;
        }

        /// <summary>
        /// Throws NotSupportedException instead of returning null, so call it only where an
        /// authenticated Morph identity is required.
        /// </summary>
        public static MorphUserIdentityBase AsUserIdentityBase(this IIdentity identity)
        {
            if (identity is MorphUserIdentityBase casted && casted.IsAuthenticated)
            {
                return casted;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks the runtime type only; IsAuthenticated is not consulted.
        /// </summary>
        public static bool IsAnonymous(this IIdentity identity)
        {
            if (identity is AnonymousUserIdentity)
                return true;
            return false;
        }

        public static MorphUserIdentityBase AsMorphUserIdentity(this ClaimsPrincipal claimsPrincipal)
        {
            return claimsPrincipal.Identity.AsUserIdentityBase();
        }

        /// <summary>
        /// Returns null for other identity types and for unauthenticated ones.
        /// </summary>
        public static PasswordProtectedSpaceIdentity AsPasswordProtectedSpaceOrDefault(this IIdentity identity)
        {
            if (identity is PasswordProtectedSpaceIdentity casted && casted.IsAuthenticated)
            {
                return casted;
            }
            return null;
        }
    }
}
