/*
 * Wraps the claims principal of the signed-in user. Null is rejected, so MorphUserPrincipal is
 * never null once built.
 */
using System;
using System.Security.Claims;

namespace Morph.Server.BusinessLogic.Model.Auth
{
    public class CurrentAuthenticatedUser
    {
        public ClaimsPrincipal MorphUserPrincipal { get; private set; }

        public CurrentAuthenticatedUser(ClaimsPrincipal morphUserPrincipal)
        {
            MorphUserPrincipal = morphUserPrincipal ?? throw new ArgumentNullException(nameof(morphUserPrincipal));
        }
    }
}
