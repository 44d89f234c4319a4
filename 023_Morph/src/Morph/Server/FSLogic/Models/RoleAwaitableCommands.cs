using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Sets the roles a user holds in a space on the event bus; its result is the user's assignment as stored
    /// (what the role assignment commands' SetUserRoleAssignmentAsync gives).
    /// </summary>
    [Serializable]
    public sealed class SetUserRoleAssignmentAwaitableCommand : AwaitableRequest<GroupedRoleAssignment, SetUserRoleAssignment>
    {
        public SetUserRoleAssignmentAwaitableCommand(InitiatorContext initiatorContext, SetUserRoleAssignment request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Sets the roles a user group holds in a space on the event bus; its result is the group's assignment as stored.</summary>
    [Serializable]
    public sealed class SetUserGroupRoleAssignmentAwaitableCommand : AwaitableRequest<GroupedRoleAssignment, SetUserGroupRoleAssignment>
    {
        public SetUserGroupRoleAssignmentAwaitableCommand(InitiatorContext initiatorContext, SetUserGroupRoleAssignment request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Removes a user's assignment in a space on the event bus; its result is how many assignments went.</summary>
    [Serializable]
    public sealed class DeleteUserRoleAssignmentAwaitableCommand : AwaitableRequest<int, DeleteUserRoleAssignment>
    {
        public DeleteUserRoleAssignmentAwaitableCommand(InitiatorContext initiatorContext, DeleteUserRoleAssignment request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Removes a user group's assignment in a space on the event bus; its result is how many assignments went.</summary>
    [Serializable]
    public sealed class DeleteUserGroupRoleAssignmentAwaitableCommand : AwaitableRequest<int, DeleteUserGroupRoleAssignment>
    {
        public DeleteUserGroupRoleAssignmentAwaitableCommand(InitiatorContext initiatorContext, DeleteUserGroupRoleAssignment request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Removes every assignment of a space on the event bus; its result is how many went.</summary>
    [Serializable]
    public sealed class DeleteEntireSpaceRoleAssignmentsAwaitableCommand : AwaitableRequest<int, DeleteEntireSpaceRoleAssignments>
    {
        public DeleteEntireSpaceRoleAssignmentsAwaitableCommand(InitiatorContext initiatorContext, DeleteEntireSpaceRoleAssignments request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Removes a user group's assignments in every space on the event bus; its result is how many went.</summary>
    [Serializable]
    public sealed class DeleteUserGroupRoleAssignmentInAllSpacesAwaitableCommand : AwaitableRequest<int, DeleteUserGroupRoleAssignmentAllSpaces>
    {
        public DeleteUserGroupRoleAssignmentInAllSpacesAwaitableCommand(InitiatorContext initiatorContext, DeleteUserGroupRoleAssignmentAllSpaces request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Creates a role of a space on the event bus; its result is the role created.</summary>
    [Serializable]
    public sealed class CreateRoleAwaitableCommand : AwaitableRequest<RoleEntity, CreateRole>
    {
        public CreateRoleAwaitableCommand(InitiatorContext initiatorContext, CreateRole request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Patches a role on the event bus; its result is the role patched, or the validation errors of the patch.</summary>
    [Serializable]
    public sealed class PatchRoleAwaitableCommand : AwaitableRequest<FSharpResult<RoleEntity, object>, PatchRole>
    {
        public PatchRoleAwaitableCommand(InitiatorContext initiatorContext, PatchRole request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Deletes a role on the event bus; its result tells whether one was deleted.</summary>
    [Serializable]
    public sealed class DeleteRoleAwaitableCommand : AwaitableRequest<bool, DeleteRole>
    {
        public DeleteRoleAwaitableCommand(InitiatorContext initiatorContext, DeleteRole request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Deletes every role of a space on the event bus.</summary>
    [Serializable]
    public sealed class DeleteEntireSpaceRolesAwaitableCommand : AwaitableRequest<bool, DeleteEntireSpaceRoles>
    {
        public DeleteEntireSpaceRolesAwaitableCommand(InitiatorContext initiatorContext, DeleteEntireSpaceRoles request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Creates the built-in roles a space misses on the event bus; its result is the roles created.</summary>
    [Serializable]
    public sealed class RecreateMissingSpaceRolesAwaitableCommand : AwaitableRequest<RoleEntity[], RecreateMissingRoles>
    {
        public RecreateMissingSpaceRolesAwaitableCommand(InitiatorContext initiatorContext, RecreateMissingRoles request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }
}
