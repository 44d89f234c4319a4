using System;
using System.Linq;

namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// The permissions a user holds in one space, after every role assigned to the user (and the
    /// user's groups) for that space has been flattened.
    /// </summary>
    [Serializable]
    public class SpaceEffectivePermissions
    {
        public SpaceEffectivePermissions(string spaceNameNormalized, SpaceRolePermission[] effectivePermissions)
        {
            this.spaceNameNormalized = spaceNameNormalized;
            this.effectivePermissions = effectivePermissions ?? Array.Empty<SpaceRolePermission>();
        }

        internal readonly string spaceNameNormalized;
        internal readonly SpaceRolePermission[] effectivePermissions;

        public string SpaceNameNormalized => this.spaceNameNormalized;

        public SpaceRolePermission[] EffectivePermissions => this.effectivePermissions;

        public bool Has(SpaceRolePermission permission) => this.effectivePermissions.Contains(permission);

        /// <summary>
        /// An administrator of the space: every space permission there is.
        /// </summary>
        [Serializable]
        public sealed class AdminForSpace : SpaceEffectivePermissions
        {
            public AdminForSpace(string spaceNameNormalized)
                : base(spaceNameNormalized, Enum.GetValues<SpaceRolePermission>().Where(x => x != SpaceRolePermission.None).ToArray())
            {
            }
        }
    }
}
