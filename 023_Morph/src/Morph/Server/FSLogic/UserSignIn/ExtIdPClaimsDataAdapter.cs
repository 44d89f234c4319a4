using System;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.FSLogic.UserSignIn
{
    /// <summary>
    /// The claims of an external identity provider for the user the Windows scheme signed in: the user's object id
    /// (its SID, else its name identifier, else its name), its fully qualified name (DOMAIN\name), its group SIDs.
    /// The rescue login asks an admin privilege of the user (see RescueLoginAuthenticationIdP): a Windows user outside
    /// the local Administrators is refused.
    /// </summary>
    public static class ExtIdPClaimsDataAdapter
    {
        public static FSharpResult<ExtIdPClaimsData, string> FromWindowsPrincipal(IdPId idPId, ClaimsPrincipal principal)
        {
            var identity = principal?.Identity;
            if (identity == null || !identity.IsAuthenticated || string.IsNullOrEmpty(identity.Name))
            {
                return FSharpResult<ExtIdPClaimsData, string>.NewError("The Windows user is not signed in");
            }

            if (OperatingSystem.IsWindows() && idPId.Equals(WellKnownIdPId.RescueLogin) && principal is WindowsPrincipal windowsPrincipal
                && !windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return FSharpResult<ExtIdPClaimsData, string>.NewError("The user must have an admin privilege to sign in");
            }

            var objectId = principal.FindFirst(ClaimTypes.PrimarySid)?.Value ?? principal.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? identity.Name;
            return FSharpResult<ExtIdPClaimsData, string>.NewOk(new ExtIdPClaimsData
            {
                userObjectId = StrictIdPObjectId.FromString(objectId),
                userFqn = identity.Name,
                userDeferredObjectId = DeferredIdPObjectId.FromStringAsOption(identity.Name),
                idPId = idPId,
                groupsObjectIds = principal.FindAll(ClaimTypes.GroupSid).Select(x => StrictIdPObjectId.FromString(x.Value)).ToArray(),
                displayName = identity.Name,
            });
        }
    }
}
