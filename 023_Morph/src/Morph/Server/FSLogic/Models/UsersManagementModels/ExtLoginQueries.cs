using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Users;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>
    /// Finds the user login of an identity provider by the user's object id there: its deferred id (a user not
    /// synced yet), its strict object id, or both.
    /// </summary>
    [Serializable]
    public sealed class FindUserLoginByObjectId
    {
        public FindUserLoginByObjectId(IdPId idPId, FSharpOption<DeferredIdPObjectId> deferredObjectId,
            FSharpOption<StrictIdPObjectId> objectId)
        {
            this.IdPId = idPId;
            this.DeferredObjectId = deferredObjectId;
            this.ObjectId = objectId;
        }

        public IdPId IdPId { get; }

        public FSharpOption<DeferredIdPObjectId> DeferredObjectId { get; }

        public FSharpOption<StrictIdPObjectId> ObjectId { get; }
    }

    /// <summary>
    /// Finds the user login of an identity provider as FindUserLoginByObjectId does, and the user groups of that
    /// provider with the given object ids (the groups the provider says the user is a member of).
    /// </summary>
    [Serializable]
    public sealed class FindUserAndExtGroupsByObjectId
    {
        public FindUserAndExtGroupsByObjectId(IdPId idPId, FSharpOption<DeferredIdPObjectId> deferredObjectId,
            FSharpOption<StrictIdPObjectId> objectId, StrictIdPObjectId[] groupObjectIds)
        {
            this.IdPId = idPId;
            this.DeferredObjectId = deferredObjectId;
            this.ObjectId = objectId;
            this.GroupObjectIds = groupObjectIds;
        }

        public IdPId IdPId { get; }

        public FSharpOption<DeferredIdPObjectId> DeferredObjectId { get; }

        public FSharpOption<StrictIdPObjectId> ObjectId { get; }

        public StrictIdPObjectId[] GroupObjectIds { get; }
    }

    /// <summary>
    /// What FindUserAndExtGroupsByObjectId found: the user account with its login (or the failure of that
    /// lookup), and the groups found, read in the same scope whatever the account lookup gave.
    /// </summary>
    [Serializable]
    public sealed class FindUserAndExtGroupsByObjectIdResult
    {
        public FindUserAndExtGroupsByObjectIdResult(FSharpResult<FSharpOption<UserAccountWithLogin>, Exception> user,
            UserGroupEntity[] groups)
        {
            this.User = user;
            this.Groups = groups;
        }

        public FSharpResult<FSharpOption<UserAccountWithLogin>, Exception> User { get; }

        public UserGroupEntity[] Groups { get; }
    }
}
