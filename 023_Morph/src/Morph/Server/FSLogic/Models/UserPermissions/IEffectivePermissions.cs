using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// A unified accessor interface for one-time identities and persistent identities.
    /// </summary>
    public interface IEffectivePermissions
    {
        /// <summary>
        /// Effective permissions for given Space
        /// </summary>
        /// <returns></returns>
        FSharpOption<SpaceEffectivePermissions> TryGetForSpaceOption(IServerSpaceLight serverSpace);

        /// <summary>
        /// Gets list of global permissions for the user.
        /// </summary>
        EphemeralUserPermissions EphemeralPermissions { get; }

        /// <summary>
        /// true if the user is allowed to access the given space somehow
        /// </summary>
        /// <param name="serverSpace"></param>
        /// <returns></returns>
        bool HasSpaceAccess(IServerSpaceLight serverSpace);

        /// <summary>
        /// true if the user is allowed to access the given space (with certian roles mentioned explicitly, not because of some group's membership)
        /// </summary>
        /// <param name="serverSpace"></param>
        /// <returns></returns>
        bool HasExplicitSpaceAccess(IServerSpaceLight serverSpace);

        /// <summary>
        /// Get a list of normalized space names for which user has any explicitly-defined access.
        /// </summary>
        /// <returns></returns>
        string[] GetAllowedSpaceNamesNormalized();

        /// <summary>
        /// Does the user have given role? NOTE: group roles may be guessed if group became known earlier.
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        bool HasAssignedRoleId(RoleId roleId);

        /// <summary>
        /// Does the user have any access to at least one space (including access to catalog and shared pools)?
        /// </summary>
        /// <returns></returns>
        bool HasAccess();
    }
}
