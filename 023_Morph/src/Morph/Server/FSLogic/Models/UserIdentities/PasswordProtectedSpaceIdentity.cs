using System;
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Models.UserIdentities
{
    /// <summary>
    /// The identity of a sign-in with a space password (the legacy space access): the shared
    /// service account of password-protected spaces, bound to one space.
    /// </summary>
    [Serializable]
    public sealed class PasswordProtectedSpaceIdentity : MorphUserIdentityBase
    {
        public PasswordProtectedSpaceIdentity(UserName userName, UserId userId, string spaceName, UserGroupId[] userGroupIds)
            : base(userName, userId, userGroupIds, IdPType.Unknown)
        {
            SpaceName = spaceName;
        }

        public string SpaceName { get; }

        public string SpaceNameNormalized => SpaceBaseHelper.NormalizeName(SpaceName);
    }
}
