/*
 * Bundles the inputs of an authorization check: the user, an optional untyped resource, the
 * initiator type, effective permissions and the requirements to evaluate.
 */
using System;

using Microsoft.FSharp.Core;

using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models.AuthorizationModels
{
    [Serializable]
    public sealed class AuthorizationHandlerContext
    {
        internal IUserIdentity user;
        internal FSharpOption<object> resource;
        internal InitiatorType initiator;
        internal IEffectivePermissions effectivePermissions;
        internal IAuthorizationRequirement[] requirements;
    }
}
