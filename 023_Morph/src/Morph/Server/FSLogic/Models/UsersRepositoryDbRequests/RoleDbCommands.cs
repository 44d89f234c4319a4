using System;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Models.UsersRepositoryDbRequests
{
    /// <summary>
    /// A new role of a scope as the roles repository writes it.
    /// </summary>
    [Serializable]
    public sealed class AddRoleDbCommand
    {
        public AddRoleDbCommand(RoleId roleId, RoleType roleType, RoleKind roleKind, RoleScope roleScope, RoleContent content)
        {
            this.roleId = roleId;
            this.roleType = roleType;
            this.roleKind = roleKind;
            this.roleScope = roleScope;
            this.content = content;
        }

        public RoleId roleId { get; }
        public RoleType roleType { get; }
        public RoleKind roleKind { get; }
        public RoleScope roleScope { get; }
        public RoleContent content { get; }
    }

    /// <summary>
    /// The new content of a role of a scope.
    /// </summary>
    [Serializable]
    public sealed class UpdateRoleDbCommand
    {
        public UpdateRoleDbCommand(RoleId roleId, RoleScope roleScope, RoleContent content)
        {
            this.roleId = roleId;
            this.roleScope = roleScope;
            this.content = content;
        }

        public RoleId roleId { get; }
        public RoleScope roleScope { get; }
        public RoleContent content { get; }
    }
}
