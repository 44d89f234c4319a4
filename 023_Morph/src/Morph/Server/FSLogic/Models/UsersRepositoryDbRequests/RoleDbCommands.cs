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

namespace Morph.Server.FSLogic.Models.UsersRepositoryDbRequests
{
    /// <summary>
    /// The roles a user or a group holds in a scope from now on, replacing the ones it held.
    /// </summary>
    [Serializable]
    public sealed class SetRoleAssignmentsDbCommand
    {
        public SetRoleAssignmentsDbCommand(RoleIdentity assignee, RoleScope roleScope, RoleId[] roleIds, DateTime assignedOn)
        {
            this.Assignee = assignee;
            this.RoleScope = roleScope;
            this.RoleIds = roleIds;
            this.AssignedOn = assignedOn;
        }

        public RoleIdentity Assignee { get; }
        public RoleScope RoleScope { get; }
        public RoleId[] RoleIds { get; }
        public DateTime AssignedOn { get; }
    }
}
