using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>
    /// A group of an identity provider linked as a user group, with its notes.
    /// </summary>
    [Serializable]
    public sealed class AddExtUserGroupRequest
    {
        public AddExtUserGroupRequest(IdPExtGroup idPExtGroup, UserGroupContent content)
        {
            this.idPExtGroup = idPExtGroup;
            this.content = content;
        }

        public IdPExtGroup idPExtGroup { get; }
        public UserGroupContent content { get; }
    }

    [Serializable]
    public sealed class DeleteUserGroupRequest
    {
        public DeleteUserGroupRequest(UserGroupId userGroupId)
        {
            this.userGroupId = userGroupId;
        }

        public UserGroupId userGroupId { get; }
    }

    /// <summary>
    /// A change of a user group, worked out from the group as it is stored (an error value leaves it
    /// unchanged).
    /// </summary>
    [Serializable]
    public sealed class PatchUserGroupRequest
    {
        public PatchUserGroupRequest(UserGroupId userGroupId, Func<UserGroupEntity, FSharpResult<UserGroupContent, object>> patchAction)
        {
            this.userGroupId = userGroupId;
            this.patchAction = patchAction;
        }

        public UserGroupId userGroupId { get; }
        public Func<UserGroupEntity, FSharpResult<UserGroupContent, object>> patchAction { get; }
    }

    /// <summary>Every user group linked from an identity provider.</summary>
    [Serializable]
    public sealed class DeleteUserGroupsByIdPRequest
    {
        public DeleteUserGroupsByIdPRequest(IdPId idPId)
        {
            this.idPId = idPId;
        }

        public IdPId idPId { get; }
    }
}
