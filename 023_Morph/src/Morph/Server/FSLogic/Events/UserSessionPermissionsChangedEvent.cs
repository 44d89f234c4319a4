/*
 * Sealed user session event carrying a user's updated effective permissions together with the
 * sign-in scope and the session id of that session; the user id stays internal, while the other
 * three are exposed read-only.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;
using System;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.Sealed]
    public sealed class UserSessionPermissionsChangedEvent : UserSessionBaseEvent
    {
        internal UserId userId;
        internal IEffectivePermissions updatedPermissions;
        internal SignInScopes signInScope;
        internal UserSessionId sessionId;

        public IEffectivePermissions UpdatedPermissions => updatedPermissions;

        public SignInScopes SignInScope => signInScope;

        public UserSessionId SessionId => sessionId;
    }
}
