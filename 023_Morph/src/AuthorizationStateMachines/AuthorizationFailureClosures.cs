/*
 * Pairs each authorization requirement with a new AuthorizationFailureReason that carries the
 * message captured at construction. Mapping several requirements therefore gives every one of them
 * the same reason text, each in its own reason object.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace AuthorizationStateMachines
{
    internal static class AuthorizationFailureClosures
    {
        internal sealed class AuthorizationFailureTupleMapper : FSharpFunc<IAuthorizationRequirement, Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>
        {
            public string message;

            internal AuthorizationFailureTupleMapper(string message)
            {
                this.message = message;
            }

            public override Tuple<IAuthorizationRequirement, AuthorizationFailureReason> Invoke(IAuthorizationRequirement requirement)
            {
                return new Tuple<IAuthorizationRequirement, AuthorizationFailureReason>(requirement, new AuthorizationFailureReason(message));
            }
        }
    }
}
