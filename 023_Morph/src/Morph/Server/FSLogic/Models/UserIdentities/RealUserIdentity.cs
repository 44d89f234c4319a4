/*
 * Represents a user identity that comes from an identity provider, adding the provider id and an
 * optional full name and email to the base identity.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UserIdentities
{
    [Serializable]
    public sealed class RealUserIdentity : MorphUserIdentityBase
    {
        // ReSharper disable InconsistentNaming

        internal FSharpOption<string> fullName;
        internal FSharpOption<string> email;

        internal int IdentityFlags;

        public RealUserIdentity(UserName userName, UserId userId, UserGroupId[] userGroupIds, IdPType authProviderType, IdPId idPId,
            FSharpOption<string> fullName, FSharpOption<string> email)
            : base(userName, userId, userGroupIds, authProviderType)
        {
            // IdPId is set here rather than passed to the base constructor, which receives only
            // the provider type.
            this.IdPId = idPId;
            this.fullName = fullName;
            this.email = email;
        }

        public FSharpOption<string> FullName => fullName;

        public FSharpOption<string> Email => email;

        // ReSharper restore InconsistentNaming
    }
}
