using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>
    /// A new user-defined role of a space, its permissions optionally copied from another role there.
    /// </summary>
    [Serializable]
    public sealed class CreateRole
    {
        public CreateRole(FSharpOption<RoleId> InitFromRoleId, RoleType RoleType, RoleContent Content, string SpaceName)
        {
            this.initFromRole = InitFromRoleId;
            this.roleType = RoleType;
            this.content = Content;
            this.spaceName = SpaceName;
        }

        public FSharpOption<RoleId> initFromRole { get; }
        public RoleType roleType { get; }
        public RoleContent content { get; }
        public string spaceName { get; }
    }

    /// <summary>
    /// A change of a role of a space, worked out from the role as it is stored (an error value leaves it
    /// unchanged).
    /// </summary>
    [Serializable]
    public sealed class PatchRole
    {
        public PatchRole(RoleId roleId, string spaceName, Func<RoleEntity, FSharpResult<RoleContent, object>> patchAction)
        {
            this.roleId = roleId;
            this.spaceName = spaceName;
            this.patchAction = patchAction;
        }

        public RoleId roleId { get; }
        public string spaceName { get; }
        public Func<RoleEntity, FSharpResult<RoleContent, object>> patchAction { get; }
    }

    [Serializable]
    public sealed class DeleteRole
    {
        public DeleteRole(RoleId roleId, string spaceName, ServerSpaceAccessConfig spaceAccessConfig)
        {
            this.roleId = roleId;
            this.spaceName = spaceName;
            this.spaceAccessConfig = spaceAccessConfig;
        }

        public RoleId roleId { get; }
        public string spaceName { get; }
        public ServerSpaceAccessConfig spaceAccessConfig { get; }
    }

    [Serializable]
    public sealed class DeleteEntireSpaceRoles
    {
        public DeleteEntireSpaceRoles(string spaceName)
        {
            this.spaceName = spaceName;
        }

        public string spaceName { get; }
    }

    /// <summary>
    /// The built-in roles a space needs under its access settings, now and (when known) before.
    /// </summary>
    [Serializable]
    public sealed class RecreateMissingRoles
    {
        public RecreateMissingRoles(string spaceName, ServerSpaceAccessConfig accessConfig, FSharpOption<ServerSpaceAccessConfig> prevAccessConfig)
        {
            this.spaceName = spaceName;
            this.accessConfig = accessConfig;
            this.prevAccessConfig = prevAccessConfig;
        }

        public string spaceName { get; }
        public ServerSpaceAccessConfig accessConfig { get; }
        public FSharpOption<ServerSpaceAccessConfig> prevAccessConfig { get; }
    }

    [Serializable]
    public sealed class CreateADefaultRole
    {
        public CreateADefaultRole(string spaceName, FSharpOption<string> notes, SpaceRolePermissionsConfiguration permissions)
        {
            this.spaceName = spaceName;
            this.notes = notes;
            this.permissions = permissions;
        }

        public string spaceName { get; }
        public FSharpOption<string> notes { get; }
        public SpaceRolePermissionsConfiguration permissions { get; }
    }

    [Serializable]
    public sealed class CreateAnAnonymousRole
    {
        public CreateAnAnonymousRole(string spaceName, FSharpOption<string> notes, SpaceRolePermissionsConfiguration permissions)
        {
            this.spaceName = spaceName;
            this.notes = notes;
            this.permissions = permissions;
        }

        public string spaceName { get; }
        public FSharpOption<string> notes { get; }
        public SpaceRolePermissionsConfiguration permissions { get; }
    }
}
