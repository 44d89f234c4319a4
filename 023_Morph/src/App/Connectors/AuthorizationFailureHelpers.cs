/*
 * Adapts a fixed message into an F# function value: given an authorization requirement, it returns
 * that same requirement paired with a new AuthorizationFailureReason built from the message.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace App.Connectors {

  internal static class AuthorizationFailureHelpers {

    [Serializable]
    internal sealed class FailureReasonFunc : FSharpFunc<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>> {
      /// <summary>
      /// Public and writable; Invoke reads it on every call, so a change after construction alters
      /// every later result.
      /// </summary>
      public string message;

      [DebuggerNonUserCode]
      internal FailureReasonFunc(string message) {
        this.message = message;
      }
      public override Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason> Invoke(Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement x) {
        // Each call builds a fresh reason object, while the requirement passes through unchanged
        // as the first item.
        return new Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>(x, new Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason(message));
      }
    }
  }
}
