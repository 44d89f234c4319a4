/*
 * Two admin requirement sets that use the same AdminAuthorizationRequirement type and differ only
 * in the constructor argument.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using Requirements;

public partial class Policy
{
    public static readonly IAuthorizationRequirement[] AdminRequirements =
        new IAuthorizationRequirement[]
           {
               new AdminAuthorizationRequirement()
           };

    /// <summary>
    /// Passes true to the constructor; what that flag changes is decided inside
    /// AdminAuthorizationRequirement.
    /// </summary>
    public static readonly IAuthorizationRequirement[] AdminWebSpaceRequirements =
        new IAuthorizationRequirement[]
           {
               new AdminAuthorizationRequirement(true)
           };
}
