using System;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;

namespace Morph.Server.FSLogic.Models.UserSignIn
{
    /// <summary>
    /// What the sign-in service hands the session service for an approved sign-in: where it came
    /// from, who signed in and with which permissions, and whether the session is kept.
    /// </summary>
    [Serializable]
    public sealed class OpenUserSessionRequest
    {
        public OpenUserSessionRequest(SignInContext signInContext, UserProtoContext userProtoContext, MorphUserIdentityBase identity,
            IEffectivePermissions effectivePermissions, IdPSucceededSigninData idPSucceededSigninData, bool keepSignedIn)
        {
            SignInContext = signInContext;
            UserProtoContext = userProtoContext;
            Identity = identity;
            EffectivePermissions = effectivePermissions;
            IdPSucceededSigninData = idPSucceededSigninData;
            KeepSignedIn = keepSignedIn;
        }

        public SignInContext SignInContext { get; }
        public UserProtoContext UserProtoContext { get; }
        public MorphUserIdentityBase Identity { get; }
        public IEffectivePermissions EffectivePermissions { get; }
        public IdPSucceededSigninData IdPSucceededSigninData { get; }
        public bool KeepSignedIn { get; }
    }
}
