using System;
using System.Collections;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models.UserSignIn
{
    /// <summary>
    /// A sign-in an identity provider approved for a user who has no account here yet: the provider, the claims it
    /// gave, how the initiator authenticated, the user's groups, the server-wide permissions and the notes the
    /// account is to be created with (IAutoUserAccountCreator creates it).
    /// </summary>
    [Serializable]
    public sealed class ApproveButNoUserAccountData
    {
        public ApproveButNoUserAccountData(IdPIdDefinition idPDefinition, ExtIdPClaimsData claims,
            InitiatorAuthentication initiatorAuthentication, UserGroupId[] userGroupIds,
            ServerWideUserPermission[] serverWidePermissions, string notes)
        {
            IdPDefinition = idPDefinition;
            Claims = claims;
            InitiatorAuthentication = initiatorAuthentication;
            UserGroupIds = userGroupIds;
            ServerWidePermissions = serverWidePermissions;
            Notes = notes;
        }

        public IdPIdDefinition IdPDefinition { get; }
        public ExtIdPClaimsData Claims { get; }
        public InitiatorAuthentication InitiatorAuthentication { get; }
        public UserGroupId[] UserGroupIds { get; }
        public ServerWideUserPermission[] ServerWidePermissions { get; }
        public string Notes { get; }

        public int GetHashCode(IEqualityComparer comp) => comp.GetHashCode(Claims.userFqn);

        public bool Equals(ApproveButNoUserAccountData obj, IEqualityComparer comp) =>
            obj != null && comp.Equals(Claims.userFqn, obj.Claims.userFqn) && comp.Equals(IdPDefinition, obj.IdPDefinition);
    }
}
