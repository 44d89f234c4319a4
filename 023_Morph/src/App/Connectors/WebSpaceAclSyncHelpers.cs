/*
 * Authorizes and then applies batch deletion, suspension or activation of web space users held in
 * a dictionary, with each step built as a Ply task from small function objects. Each entry method
 * (DeleteWebSpaceUsers, SuspendWebSpaceUsers, ActivateWebSpaceUsers) creates an empty list of
 * mgoId strings and one enumerator over the dictionary values. It then combines two steps: a
 * try/finally loop that walks the enumerator and authorizes each item, and a follow-up step that
 * receives the collected list. The loop objects share one enumerator instance, so the MoveNext
 * function must advance it before the loop body reads Current. The Unwrap methods turn a gateway
 * FSharpResult into a Ply value on Ok, or throw the exception that ConvertToException builds from
 * the link's root URL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Ply;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Executors;

namespace App.Connectors {
  internal static partial class WebSpaceAclSyncHelpers {
    [Serializable]
    internal sealed partial class DeletionAuthorizationState : FSharpFunc<Unit, Ply<Unit>> {
      /// <summary>
      /// Holds the deletion list being filled, the item under check and the awaiter of its
      /// authorization task; DebuggerNonUserCode lets the debugger step over this constructor.
      /// </summary>
      [DebuggerNonUserCode]
      internal DeletionAuthorizationState(List<string> allowedForDeletionList,
                   WebSpaceAclItem   gatewayAcl,
                   ConfiguredTaskAwaitable<AuthorizationResult>.ConfiguredTaskAwaiter awt) {
        this.allowedForDeletionList = allowedForDeletionList;
        this.gatewayAcl             = gatewayAcl;
        this.awt                    = awt;
      }

      /// <summary>
      /// The item that the awaited authorization result applies to.
      /// </summary>
      public WebSpaceAclItem gatewayAcl;
      /// <summary>
      /// Awaiter of the AuthorizationResult task, hidden from debugger variable views by
      /// DebuggerBrowsableState.Never.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ConfiguredTaskAwaitable<AuthorizationResult>.ConfiguredTaskAwaiter awt;
    }

    /// <summary>
    /// Loop condition for ForEachAclForDeletion. It returns false at once for an empty dictionary,
    /// so the loop body never runs.
    /// </summary>
    [Serializable]
    internal sealed class DeletionEnumeratorMoveNext : FSharpFunc<Unit, bool> {
      [DebuggerNonUserCode]
      internal DeletionEnumeratorMoveNext(IEnumerator<WebSpaceAclItem> e) { this.e = e; }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<WebSpaceAclItem> e;

      /// <summary>
      /// Each call advances the enumerator that DeletionLoopBody also holds, so this must run
      /// before every body call; Current is only meaningful after MoveNext returned true.
      /// </summary>
      public override bool Invoke(Unit unitVar) { return e.MoveNext(); }
    }

    [Serializable]
    internal sealed partial class DeletionLoopBody : FSharpFunc<Unit, Ply<Unit>> {
      /// <summary>
      /// The handler and the context fields below are passed unchanged to AuthorizeAclForDeletion
      /// for every item of one DeleteWebSpaceUsers call.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public WebSpaceAclCommandHandler @this;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public InitiatorContext initiatorContext;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CancellationToken cancellationToken;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public WebSpaceLink webSpaceLink;
      /// <summary>
      /// Same enumerator instance as in DeletionEnumeratorMoveNext; the body reads it but never
      /// advances it.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<WebSpaceAclItem> e;

      /// <summary>
      /// Authorizes only the current item. The Ply while loop waits for the returned step before
      /// asking for the next item, so items are checked one at a time in the dictionary's
      /// enumeration order.
      /// </summary>
      public override Ply<Unit>
        Invoke(Unit unitVar0) {
        return AuthorizeAclForDeletion(@this,
                   initiatorContext,
                   cancellationToken,
                   webSpaceLink,
                   allowedForDeletionList,
                   e.Current);
      }
    }

    [Serializable]
    internal sealed partial class DeletionTryBody : FSharpFunc<Unit, Ply<Unit>> {
      /// <summary>
      /// Try body built by DeleteWebSpaceUsers; one call runs the whole authorization loop over the
      /// enumerator.
      /// </summary>
      public WebSpaceAclCommandHandler @this;
      public InitiatorContext initiatorContext;
      public CancellationToken cancellationToken;
      public WebSpaceLink webSpaceLink;
      /// <summary>
      /// Enumerator created in DeleteWebSpaceUsers; the same object is given to
      /// DeletionEnumeratorDispose as the finally step.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<WebSpaceAclItem> disposable;

      /// <summary>
      /// Any exception from the loop leaves through this call into the enclosing tryFinally, which
      /// runs the finally step before passing the exception on.
      /// </summary>
      public override Ply<Unit>
        Invoke(Unit unitVar0) {
        return ForEachAclForDeletion(@this,
                   initiatorContext,
                   cancellationToken,
                   webSpaceLink,
                   allowedForDeletionList,
                   disposable);
      }
    }

    [Serializable]
    internal sealed partial class DeletionEnumeratorDispose : FSharpFunc<Unit, Unit> {
      /// <summary>
      /// Finally step of the deletion try/finally. It holds the enumerator that the loop walked, so
      /// it runs once the loop ends, whether the loop finished or threw.
      /// </summary>
      [DebuggerNonUserCode]
      internal DeletionEnumeratorDispose(IEnumerator<WebSpaceAclItem> disposable) {
        this.disposable = disposable;
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<WebSpaceAclItem> disposable;
    }

    [Serializable]
    internal sealed partial class AwaitWebSpaceAclItem : FSharpFunc<Unit, Ply<WebSpaceAclItem>> {
      /// <summary>
      /// Holds the awaiter of a task that produces one WebSpaceAclItem.
      /// </summary>
      [DebuggerNonUserCode]
      internal AwaitWebSpaceAclItem(ConfiguredTaskAwaitable<WebSpaceAclItem>.ConfiguredTaskAwaiter awt) {
        this.awt = awt;
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ConfiguredTaskAwaitable<WebSpaceAclItem>.ConfiguredTaskAwaiter awt;
    }

    /// <summary>
    /// Maps a gateway result to a Ply. Ok yields the item at once; Error is converted and thrown,
    /// so a caller only ever receives a value on success.
    /// </summary>
    internal static Ply<WebSpaceAclItem>
      UnwrapWebSpaceAclItem(WebSpaceAclCommandHandler    @this,
          WebSpaceLink                 webSpaceLink,
          FSharpResult<
            WebSpaceAclItem, GatewayWebSyncError> _arg3) {
      if (_arg3.Tag == FSharpResult<WebSpaceAclItem, GatewayWebSyncError>.Tags.Ok) {
        return new Ply<WebSpaceAclItem>(_arg3.ResultValue);
      }

      GatewayWebSyncError e  = _arg3.ErrorValue;
      // The web space's root URL is passed with the error, so the exception is built for the
      // gateway location involved.
      Exception           e2 = @this.ConvertToException(webSpaceLink.webSpaceEntity.RootUrl, e);

      throw e2;
    }

    /// <summary>
    /// Same Ok/Error handling as UnwrapWebSpaceAclItem, here for a batch upsert result.
    /// </summary>
    internal static Ply<BatchUpsertWebSpaceAclEmailResult>
      UnwrapBatchUpsertResult(WebSpaceAclCommandHandler    @this,
          WebSpaceLink                 webSpaceLink,
          FSharpResult<
            BatchUpsertWebSpaceAclEmailResult, GatewayWebSyncError> _arg6) {
      if (_arg6.Tag == FSharpResult<BatchUpsertWebSpaceAclEmailResult, GatewayWebSyncError>.Tags.Ok) {
        return new Ply<BatchUpsertWebSpaceAclEmailResult>(_arg6.ResultValue);
      }

      GatewayWebSyncError e  = _arg6.ErrorValue;
      Exception           e2 = @this.ConvertToException(webSpaceLink.webSpaceEntity.RootUrl, e);

      throw e2;
    }

    [Serializable]
    internal sealed partial class SuspensionAuthorizationState : FSharpFunc<Unit, Ply<Unit>> {
      /// <summary>
      /// Suspension counterpart of DeletionAuthorizationState: it holds the suspension list, the
      /// item and its authorization awaiter.
      /// </summary>
      [DebuggerNonUserCode]
      internal SuspensionAuthorizationState(List<string> allowedForSuspensionList,
                   WebSpaceAclItem gatewayAcl,
                   ConfiguredTaskAwaitable<AuthorizationResult>.ConfiguredTaskAwaiter awt) {
        this.allowedForSuspensionList = allowedForSuspensionList;
        this.gatewayAcl               = gatewayAcl;
        this.awt                      = awt;
      }

      public WebSpaceAclItem gatewayAcl;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ConfiguredTaskAwaitable<AuthorizationResult>.ConfiguredTaskAwaiter awt;
    }

    /// <summary>
    /// Advances the enumerator that SuspensionLoopBody also holds; returning false ends
    /// ForEachAclForSuspension, at once if the dictionary is empty.
    /// </summary>
    [Serializable]
    internal sealed class SuspensionEnumeratorMoveNext : FSharpFunc<Unit, bool> {
      [DebuggerNonUserCode]
      internal SuspensionEnumeratorMoveNext(IEnumerator<WebSpaceAclItem> e) { this.e = e; }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<WebSpaceAclItem> e;

      public override bool Invoke(Unit unitVar) { return e.MoveNext(); }
    }

    [Serializable]
    internal sealed partial class SuspensionLoopBody : FSharpFunc<Unit, Ply<Unit>> {
      /// <summary>
      /// The context fields are the same for every item of one SuspendWebSpaceUsers call.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public WebSpaceAclCommandHandler @this;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public InitiatorContext initiatorContext;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CancellationToken cancellationToken;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public WebSpaceLink webSpaceLink;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<WebSpaceAclItem> e;

      /// <summary>
      /// Reads e.Current, which is valid only because SuspensionEnumeratorMoveNext has just
      /// returned true, and authorizes that one item for suspension.
      /// </summary>
      public override Ply<Unit>
        Invoke(Unit unitVar0) {
        return AuthorizeAclForSuspension(@this, initiatorContext, cancellationToken, webSpaceLink, allowedForSuspensionList, e.Current);
      }
    }

    [Serializable]
    internal sealed partial class SuspensionEnumeratorDispose : FSharpFunc<Unit, Unit> {
      /// <summary>
      /// Finally step paired with SuspensionTryBody, holding the same enumerator instance.
      /// </summary>
      [DebuggerNonUserCode]
      internal SuspensionEnumeratorDispose(IEnumerator<WebSpaceAclItem> disposable) { this.disposable = disposable; }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<WebSpaceAclItem> disposable;
    }

    [Serializable]
    internal sealed partial class SuspensionTryBody : FSharpFunc<Unit, Ply<Unit>> {
      /// <summary>
      /// Try body built by SuspendWebSpaceUsers; it runs the whole suspension authorization loop.
      /// </summary>
      public WebSpaceAclCommandHandler @this;
      public InitiatorContext initiatorContext;
      public CancellationToken cancellationToken;
      public WebSpaceLink webSpaceLink;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<WebSpaceAclItem> disposable;

      /// <summary>
      /// An exception from the loop leaves through here, so the finally step still runs before the
      /// exception reaches combine.
      /// </summary>
      public override Ply<Unit>
        Invoke(Unit unitVar0) {
        return ForEachAclForSuspension(@this,
                   initiatorContext,
                   cancellationToken,
                   webSpaceLink,
                   allowedForSuspensionList,
                   disposable);
      }
    }

    /// <summary>
    /// Deletion is strict. A Failure result throws ApiForbiddenException naming the user's email,
    /// and any other result appends the item's mgoId. Example, traced through the sequential loop:
    /// for users A, B and C where B fails, A is added, B throws, and C is never visited.
    /// </summary>
    internal static Ply<Unit>
      AddToDeletionListIfAuthorized(List<string>         allowedForDeletionList,
          WebSpaceAclItem      gatewayAcl,
          AuthorizationResult authorizationResult) {
      if (authorizationResult is AuthorizationResult.Failure) {
        throw new ApiForbiddenException($"You have no permission to delete {gatewayAcl.user.email}");
      }

      // List<string> keeps insertion order and does not remove duplicates, so two items with the
      // same mgoId would both be added.
      allowedForDeletionList.Add(gatewayAcl.mgoId);
      return TplPrimitives.zero;
    }

    /// <summary>
    /// Builds a Ply while loop in which the condition advances e and the body authorizes e.Current.
    /// Both function objects share e and the same list, so the list grows across iterations.
    /// </summary>
    internal static Ply<Unit>
      ForEachAclForDeletion(WebSpaceAclCommandHandler    @this,
          InitiatorContext     initiatorContext,
          CancellationToken    cancellationToken,
          WebSpaceLink         webSpaceLink,
          List<string>         allowedForDeletionList,
          IEnumerator<WebSpaceAclItem> e) {
      return TplPrimitives.whileLoop(new DeletionEnumeratorMoveNext(e), new DeletionLoopBody(@this, initiatorContext, cancellationToken, webSpaceLink, allowedForDeletionList, e));
    }

    /// <summary>
    /// Ok carries no value, so success is reported as true. This method never returns false; an
    /// Error is converted and thrown instead.
    /// </summary>
    internal static Ply<bool>
      UnwrapDeletionSyncResult(WebSpaceAclCommandHandler    @this,
          WebSpaceLink         webSpaceLink,
          FSharpResult<Unit, GatewayWebSyncError> _arg11) {
      if (_arg11.Tag == FSharpResult<Unit, GatewayWebSyncError>.Tags.Ok) {
        return new Ply<bool>(true);
      }

      GatewayWebSyncError e  = _arg11.ErrorValue;
      Exception           e2 = @this.ConvertToException(webSpaceLink.webSpaceEntity.RootUrl, e);

      throw e2;
    }

    /// <summary>
    /// Two phases joined by combine. First every dictionary value is authorized into
    /// allowedForDeletionList inside a try/finally; then DeleteAllowedAcls receives the list. If
    /// any item throws, the exception leaves the first phase and combine never reaches
    /// DeleteAllowedAcls. With an empty dictionary the loop body never runs and DeleteAllowedAcls
    /// gets an empty list.
    /// </summary>
    internal static Ply<bool>
      DeleteWebSpaceUsers(WebSpaceAclCommandHandler    @this,
          InitiatorContext      initiatorContext,
          CancellationToken     cancellationToken,
          WebSpaceLink          webSpaceLink,
          IDictionary<string, WebSpaceAclItem>           usersDict) {
      // A new list is made for each call and shared by reference between the loop body and
      // DeleteAllowedAcls.
      List<string> allowedForDeletionList = new();
      // The cast selects the generic IEnumerable enumerator. The one instance goes to both the try
      // body and the finally step.
      var disposable = ((IEnumerable<WebSpaceAclItem>)usersDict.Values).GetEnumerator();
      return TplPrimitives.combine<bool>(TplPrimitives.tryFinally<Unit>(new DeletionTryBody(@this,
                                                                                     initiatorContext,
                                                                                     cancellationToken,
                                                                                     webSpaceLink,
                                                                                     allowedForDeletionList,
                                                                                     disposable),
                                                 new DeletionEnumeratorDispose(disposable)),
                                   new DeleteAllowedAcls(@this,
                                                          cancellationToken,
                                                          webSpaceLink,
                                                          allowedForDeletionList));
    }

    /// <summary>
    /// Activation loop condition: it advances the shared enumerator and ends
    /// ForEachAclForActivation when it returns false.
    /// </summary>
    [Serializable]
    internal sealed class ActivationEnumeratorMoveNext : FSharpFunc<Unit, bool> {
      [DebuggerNonUserCode]
      internal ActivationEnumeratorMoveNext(IEnumerator<WebSpaceAclItem> e) { this.e = e; }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<WebSpaceAclItem> e;

      public override bool Invoke(Unit unitVar) { return e.MoveNext(); }
    }

    [Serializable]
    internal sealed partial class ActivationLoopBody : FSharpFunc<Unit, Ply<Unit>> {
      /// <summary>
      /// The context fields are the same for every item of one ActivateWebSpaceUsers call.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public WebSpaceAclCommandHandler @this;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public InitiatorContext initiatorContext;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public CancellationToken cancellationToken;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public WebSpaceLink webSpaceLink;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<WebSpaceAclItem> e;

      /// <summary>
      /// Authorizes e.Current for activation against the shared allowedForActivationList; this is
      /// valid only right after ActivationEnumeratorMoveNext returned true.
      /// </summary>
      public override Ply<Unit>
        Invoke(Unit unitVar0) {
        return AuthorizeAclForActivation(@this,
                   initiatorContext,
                   cancellationToken,
                   webSpaceLink,
                   allowedForActivationList,
                   e.Current);
      }
    }

    [Serializable]
    internal sealed partial class ActivationTryBody : FSharpFunc<Unit, Ply<Unit>> {
      /// <summary>
      /// Try body built by ActivateWebSpaceUsers; it runs the whole activation authorization loop.
      /// </summary>
      public WebSpaceAclCommandHandler @this;
      public InitiatorContext initiatorContext;
      public CancellationToken cancellationToken;
      public WebSpaceLink webSpaceLink;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<WebSpaceAclItem> disposable;

      /// <summary>
      /// Exceptions from the loop pass through here, so the finally step runs before they reach
      /// combine.
      /// </summary>
      public override Ply<Unit>
        Invoke(Unit unitVar0) {
        return ForEachAclForActivation(@this,
                   initiatorContext,
                   cancellationToken,
                   webSpaceLink,
                   allowedForActivationList,
                   disposable);
      }
    }

    [Serializable]
    internal sealed partial class ActivationEnumeratorDispose : FSharpFunc<Unit, Unit> {
      /// <summary>
      /// Finally step paired with ActivationTryBody, holding the same enumerator instance.
      /// </summary>
      [DebuggerNonUserCode]
      internal ActivationEnumeratorDispose(IEnumerator<WebSpaceAclItem> disposable) { this.disposable = disposable; }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<WebSpaceAclItem> disposable;
    }

    [Serializable]
    internal sealed partial class ActivationAuthorizationState : FSharpFunc<Unit, Ply<Unit>> {
      /// <summary>
      /// Activation counterpart of the deletion and suspension state holders: it keeps the list,
      /// the item and its authorization awaiter.
      /// </summary>
      [DebuggerNonUserCode]
      internal ActivationAuthorizationState(List<string> allowedForActivationList,
                   WebSpaceAclItem gatewayAcl,
                   ConfiguredTaskAwaitable<AuthorizationResult>.ConfiguredTaskAwaiter awt) {
        this.allowedForActivationList = allowedForActivationList;
        this.gatewayAcl               = gatewayAcl;
        this.awt                      = awt;
      }

      public WebSpaceAclItem gatewayAcl;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ConfiguredTaskAwaitable<AuthorizationResult>.ConfiguredTaskAwaiter awt;
    }

    /// <summary>
    /// Suspension is lenient. Only a Failure result leaves an item out, and nothing is thrown, so a
    /// refused user is skipped while the rest continue. Example: for users A, B and C where B is
    /// refused, the list ends with the mgoIds of A and C.
    /// </summary>
    internal static Ply<Unit>
      AddToSuspensionListIfAuthorized(List<string>         allowedForSuspensionList,
          WebSpaceAclItem      gatewayAcl,
          AuthorizationResult result) {
      // Any result other than Failure counts as permission.
      if (!(result is AuthorizationResult.Failure)) {
        allowedForSuspensionList.Add(gatewayAcl.mgoId);
        return TplPrimitives.zero;
      }

      // For a refused item the list is unchanged, and the loop goes on to the next item.
      return TplPrimitives.zero;
    }

    /// <summary>
    /// Same loop shape as ForEachAclForDeletion, with the suspension function objects sharing e and
    /// the list.
    /// </summary>
    internal static Ply<Unit>
      ForEachAclForSuspension(WebSpaceAclCommandHandler    @this,
          InitiatorContext     initiatorContext,
          CancellationToken    cancellationToken,
          WebSpaceLink         webSpaceLink,
          List<string>         allowedForSuspensionList,
          IEnumerator<WebSpaceAclItem> e) {
      return TplPrimitives.whileLoop(new SuspensionEnumeratorMoveNext(e), new SuspensionLoopBody(@this, initiatorContext, cancellationToken, webSpaceLink, allowedForSuspensionList, e));
    }

    /// <summary>
    /// Reports success as true and never returns false; an Error is converted with the root URL and
    /// thrown.
    /// </summary>
    internal static Ply<bool>
      UnwrapSuspensionSyncResult(WebSpaceAclCommandHandler    @this,
          WebSpaceLink         webSpaceLink,
          FSharpResult<
            Unit, GatewayWebSyncError> _arg20) {
      if (_arg20.Tag == FSharpResult<Unit, GatewayWebSyncError>.Tags.Ok) {
        return new Ply<bool>(true);
      }

      GatewayWebSyncError e  = _arg20.ErrorValue;
      Exception           e2 = @this.ConvertToException(webSpaceLink.webSpaceEntity.RootUrl, e);

      throw e2;
    }

    /// <summary>
    /// Same two-phase shape as DeleteWebSpaceUsers, but command is passed only to the second step,
    /// SuspendAllowedAcls, not to authorization. Refusals do not throw here, so they alone never
    /// stop that step. If every user is refused, it receives an empty list.
    /// </summary>
    internal static Ply<bool>
      SuspendWebSpaceUsers(WebSpaceAclCommandHandler    @this,
          InitiatorContext      initiatorContext,
          BatchSuspendWebSpaceAcl command,
          CancellationToken     cancellationToken,
          WebSpaceLink          webSpaceLink,
          IDictionary<string, WebSpaceAclItem>           usersDict) {
      // A new list is made for each call and shared by reference between the loop body and
      // SuspendAllowedAcls.
      List<string> allowedForSuspensionList = new();
      // One enumerator instance goes to both the try body and the finally step.
      var disposable = ((IEnumerable<WebSpaceAclItem>)usersDict.Values).GetEnumerator();
      return TplPrimitives.combine<bool>(TplPrimitives.tryFinally<Unit>(new SuspensionTryBody(@this,
                                                                    initiatorContext,
                                                                    cancellationToken,
                                                                    webSpaceLink,
                                                                    allowedForSuspensionList,
                                                                    disposable),
                                                     new SuspensionEnumeratorDispose(disposable)),
                                   new SuspendAllowedAcls(@this,
                                                          command,
                                                          cancellationToken,
                                                          webSpaceLink,
                                                          allowedForSuspensionList));
    }

    /// <summary>
    /// Same lenient rule as AddToSuspensionListIfAuthorized: only Failure excludes the item, and
    /// nothing is thrown.
    /// </summary>
    internal static Ply<Unit>
      AddToActivationListIfAuthorized(List<string>         allowedForActivationList,
          WebSpaceAclItem      gatewayAcl,
          AuthorizationResult result) {
      if (!(result is AuthorizationResult.Failure)) {
        allowedForActivationList.Add(gatewayAcl.mgoId);
        return TplPrimitives.zero;
      }

      return TplPrimitives.zero;
    }

    /// <summary>
    /// Same loop shape as the deletion and suspension loops, using the activation function objects.
    /// </summary>
    internal static Ply<Unit>
      ForEachAclForActivation(WebSpaceAclCommandHandler    @this,
          InitiatorContext     initiatorContext,
          CancellationToken    cancellationToken,
          WebSpaceLink         webSpaceLink,
          List<string>         allowedForActivationList,
          IEnumerator<WebSpaceAclItem> e) {
      return TplPrimitives.whileLoop(new ActivationEnumeratorMoveNext(e), new ActivationLoopBody(@this, initiatorContext, cancellationToken, webSpaceLink, allowedForActivationList, e));
    }

    /// <summary>
    /// Success maps to true, and an Error is converted with the link's root URL and thrown.
    /// </summary>
    internal static Ply<bool>
      UnwrapActivationSyncResult(WebSpaceAclCommandHandler    @this,
          WebSpaceLink         webSpaceLink,
          FSharpResult<Unit, GatewayWebSyncError> _arg25) {
      if (_arg25.Tag == FSharpResult<Unit, GatewayWebSyncError>.Tags.Ok) {
        return new Ply<bool>(true);
      }

      GatewayWebSyncError e  = _arg25.ErrorValue;
      Exception           e2 = @this.ConvertToException(webSpaceLink.webSpaceEntity.RootUrl, e);

      throw e2;
    }

    /// <summary>
    /// Same two phases as DeleteWebSpaceUsers, ending in ActivateAllowedAcls. Because refused users
    /// are skipped rather than thrown, the second step can run with only some of the users, or with
    /// none.
    /// </summary>
    internal static Ply<bool>
      ActivateWebSpaceUsers(WebSpaceAclCommandHandler    @this,
          InitiatorContext      initiatorContext,
          CancellationToken     cancellationToken,
          WebSpaceLink          webSpaceLink,
          IDictionary<string, WebSpaceAclItem>           usersDict) {
      // A new list is made for each call and shared by reference between the loop body and
      // ActivateAllowedAcls.
      List<string> allowedForActivationList = new();
      // One enumerator instance is walked by the loop and then handed to
      // ActivationEnumeratorDispose as the finally step.
      var disposable = ((IEnumerable<WebSpaceAclItem>)usersDict.Values).GetEnumerator();
      return TplPrimitives.combine<bool>(TplPrimitives.tryFinally<Unit>(new ActivationTryBody(@this,
                                                                    initiatorContext,
                                                                    cancellationToken,
                                                                    webSpaceLink,
                                                                    allowedForActivationList,
                                                                    disposable),
                                                     new ActivationEnumeratorDispose(disposable)),
                                   new ActivateAllowedAcls(@this,
                                                          cancellationToken,
                                                          webSpaceLink,
                                                          allowedForActivationList));
    }
  }
}
