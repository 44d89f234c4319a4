using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UsersRepositoryDbRequests
{
    /// <summary>
    /// A new group linked from an external identity provider, as the groups repository writes it.
    /// </summary>
    [Serializable]
    public sealed class AddExtUserGroupDbRequest
    {
        public AddExtUserGroupDbRequest(UserGroupId userGroupId, string displayName, IdPId idpId, StrictIdPObjectId extGroupObjectId,
            FSharpOption<string> extGroupPrincipalName, UserAccountRef linkedBy, UserGroupContent notes, string searchLookup)
        {
            this.UserGroupId = userGroupId;
            this.DisplayName = displayName;
            this.IdpId = idpId;
            this.ExtGroupObjectId = extGroupObjectId;
            this.ExtGroupPrincipalName = extGroupPrincipalName;
            this.LinkedBy = linkedBy;
            this.Notes = notes;
            this.SearchLookup = searchLookup;
        }

        public UserGroupId UserGroupId { get; }
        public string DisplayName { get; }
        public IdPId IdpId { get; }
        public StrictIdPObjectId ExtGroupObjectId { get; }
        public FSharpOption<string> ExtGroupPrincipalName { get; }
        public UserAccountRef LinkedBy { get; }
        public UserGroupContent Notes { get; }
        public string SearchLookup { get; }
    }

    /// <summary>
    /// The new content of a group and the search text built from it.
    /// </summary>
    [Serializable]
    public sealed class UpdateUserGroupDbRequest
    {
        public UpdateUserGroupDbRequest(UserGroupId userGroupId, UserGroupContent notes, string searchLookup)
        {
            this.UserGroupId = userGroupId;
            this.Notes = notes;
            this.SearchLookup = searchLookup;
        }

        public UserGroupId UserGroupId { get; }
        public UserGroupContent Notes { get; }
        public string SearchLookup { get; }
    }
}
