/*
 * Runs the per-requirement stage of an authorization handler as a Ply task. When the context's
 * resource is a TResource, it walks the context requirements that are TRequirement, hands each one
 * to ProcessRequirement, and collects outcomes into two lists: succeeded requirements and denied
 * (requirement, reason) pairs. HandleContextResource chooses the path. EnumerateRequirements and
 * EvaluateRequirements run a while loop whose guard is EnumeratorMoveNext and whose body is
 * HandleCurrentRequirement, and BuildHandlerResult packs both lists into an
 * AuthorizationHandlerResult. The lists sit in FSharpRef cells created once per call and shared by
 * every step, so appends made during the loop are seen when the result is built.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Connectors
{
  internal static partial class HandlerWorkflow
  {
    /// <summary>
    /// Appends one requirement's outcome to the shared cells and completes at once with no
    /// asynchronous work. An _Authorize result adds req to succeeded, a Deny adds the pair (req,
    /// reason) to denied, and any other case leaves both cells unchanged. Each append builds a new
    /// list with req at the end, so outcomes keep their arrival order. For example, succeeded
    /// holding [A] becomes [A; B] after B is authorized.
    /// </summary>
    internal static Ply.Ply<Microsoft.FSharp.Core.Unit> RecordRequirementResult<TRequirement>(TRequirement req, Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>> succeeded, Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>> denied, Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult res) where TRequirement : Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement
    {
      Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult result = res;
      // Only the _Authorize case carries no payload, so a type test is enough to pick it out.
      if (result is Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult._Authorize)
      {
        // The new list is written back into the cell because F# lists are immutable, and holders
        // of the same FSharpRef see the update through contents.
        succeeded.contents = Microsoft.FSharp.Core.Operators.op_Append<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>(succeeded.contents, Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>.Cons(req, Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>.Empty));
        return Ply.TplPrimitives.zero;
      }
      // The denial reason comes from the case's item field and is stored next to the requirement
      // so the final result can report why each one failed.
      if (result is Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult.Deny deny)
      {
        Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason reason = deny.item;
        denied.contents = Microsoft.FSharp.Core.Operators.op_Append<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>(denied.contents, Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>.Cons(new System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>(req, reason), Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>.Empty));
      }
      // Reached after a Deny and for any result that is neither _Authorize nor Deny, which are
      // silently ignored.
      return Ply.TplPrimitives.zero;
    }
    [System.Serializable]
    internal sealed partial class RequirementAwaiterClosure<TRequirement> : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.Unit>> where TRequirement : Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement
    {
      /// <summary>
      /// The same succeeded cell that HandleContextResource created, shared so this object's writes
      /// reach the final result.
      /// </summary>
      public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>> succeeded;
      /// <summary>
      /// The shared denied cell, holding (requirement, reason) pairs in the order they were
      /// recorded.
      /// </summary>
      public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>> denied;
      /// <summary>
      /// The requirement whose pending RequirementResult is tracked by awt.
      /// </summary>
      public TRequirement req;
      /// <summary>
      /// Awaiter for a RequirementResult task set up with ConfigureAwait, kept in a field so the
      /// pending result can be read later together with req and the two cells.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Runtime.CompilerServices.ConfiguredTaskAwaitable<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>.ConfiguredTaskAwaiter awt;
      /// <summary>
      /// Stores the two shared cells, the requirement and its awaiter unchanged, with no checks on
      /// any of them.
      /// </summary>
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal RequirementAwaiterClosure(Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>> succeeded, Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>> denied, TRequirement req, System.Runtime.CompilerServices.ConfiguredTaskAwaitable<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>.ConfiguredTaskAwaiter awt)
      {
        this.succeeded = succeeded;
        this.denied = denied;
        this.req = req;
        this.awt = awt;
      }
    }
    /// <summary>
    /// Guard of the requirement loop. Each Invoke advances the enumerator, so this guard must run
    /// before every body call reads Current.
    /// </summary>
    [System.Serializable]
    internal sealed class EnumeratorMoveNext<TRequirement> : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, bool> where TRequirement : Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Collections.Generic.IEnumerator<TRequirement> RequirementEnumerator;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal EnumeratorMoveNext(System.Collections.Generic.IEnumerator<TRequirement> requirementEnumerator)
      {
        this.RequirementEnumerator = requirementEnumerator;
      }
      /// <summary>
      /// Returns false once the filtered requirements are used up, which ends whileLoop. An empty
      /// sequence ends it on the first call, so ProcessRequirement is never reached.
      /// </summary>
      public override bool Invoke(Microsoft.FSharp.Core.Unit unitVar)
      {
        return RequirementEnumerator.MoveNext();
      }
    }
    [System.Serializable]
    internal sealed partial class HandleCurrentRequirement<TRequirement, TResource> : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.Unit>> where TRequirement : Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement
    {
      /// <summary>
      /// The handler, passed unchanged to ProcessRequirement for each requirement.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Morph.Server.FSLogic.Authorization.AuthorizationHandler<TRequirement, TResource> @this;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public TResource resource;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>> succeeded;
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>> denied;
      /// <summary>
      /// The same enumerator the guard advances. The body reads only Current and never moves it, so
      /// each requirement is handled exactly once.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Collections.Generic.IEnumerator<TRequirement> RequirementEnumerator;
      /// <summary>
      /// Passes the current requirement to ProcessRequirement along with the handler, context,
      /// typed resource and both shared cells, and returns that Ply as this iteration's step.
      /// </summary>
      public override Ply.Ply<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar0)
      {
        return HandlerWorkflow.ProcessRequirement<TRequirement, TResource>(this.@this, this.context, this.resource, this.succeeded, this.denied, this.RequirementEnumerator.Current);
      }
    }
    /// <summary>
    /// Builds the loop over the remaining requirements: whileLoop calls the EnumeratorMoveNext
    /// guard, runs the HandleCurrentRequirement body while the guard is true, and stops at the
    /// first false. Both objects hold one enumerator, so the guard's MoveNext and the body's
    /// Current stay in step.
    /// </summary>
    internal static Ply.Ply<Microsoft.FSharp.Core.Unit> EvaluateRequirements<TRequirement, TResource>(Morph.Server.FSLogic.Authorization.AuthorizationHandler<TRequirement, TResource> @this, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context, TResource resource, Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>> succeeded, Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>> denied, System.Collections.Generic.IEnumerator<TRequirement> requirementEnumerator) where TRequirement : Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement
    {
      return Ply.TplPrimitives.whileLoop(new HandlerWorkflow.EnumeratorMoveNext<TRequirement>(requirementEnumerator), new HandlerWorkflow.HandleCurrentRequirement<TRequirement, TResource>(@this, context, resource, succeeded, denied, requirementEnumerator));
    }
    [System.Serializable]
    internal sealed partial class EnumerateRequirements<TRequirement, TResource> : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.Unit>> where TRequirement : Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement
    {
      /// <summary>
      /// Captured state that is handed straight on to EvaluateRequirements; the resource here is
      /// already cast to TResource.
      /// </summary>
      public Morph.Server.FSLogic.Authorization.AuthorizationHandler<TRequirement, TResource> @this;
      public Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context;
      public TResource resource;
      public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>> succeeded;
      public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>> denied;
      /// <summary>
      /// The enumerator that drives the loop. HandleContextResource also passes it to
      /// DisposeEnumerator, which becomes the finally step around this body.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Collections.Generic.IEnumerator<TRequirement> disposable;
      /// <summary>
      /// Starts the loop from inside tryFinally, so the finally step runs after the loop whether it
      /// ends normally or fails.
      /// </summary>
      public override Ply.Ply<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar0)
      {
        return HandlerWorkflow.EvaluateRequirements<TRequirement, TResource>(this.@this, this.context, this.resource, this.succeeded, this.denied, this.disposable);
      }
    }
    [System.Serializable]
    internal sealed partial class DisposeEnumerator<TRequirement> : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> where TRequirement : Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement
    {
      /// <summary>
      /// The same enumerator object the loop iterates, held for the finally step that
      /// HandleContextResource pairs with the loop.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public System.Collections.Generic.IEnumerator<TRequirement> disposable;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal DisposeEnumerator(System.Collections.Generic.IEnumerator<TRequirement> disposable)
      {
        this.disposable = disposable;
      }
    }
    /// <summary>
    /// Final step of the matching-resource path: it reads both shared cells only when invoked,
    /// after the loop, so the result sees every append made during iteration.
    /// </summary>
    [System.Serializable]
    internal sealed class BuildHandlerResult : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerResult>>
    {
      public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>> succeeded;
      public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>> denied;
      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal BuildHandlerResult(Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>> succeeded, Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>> denied)
      {
        this.succeeded = succeeded;
        this.denied = denied;
      }
      /// <summary>
      /// Wraps the current list contents in an already completed Ply. When there were no matching
      /// requirements, both lists are empty.
      /// </summary>
      public override Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
      {
        return new Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerResult>(new Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerResult(this.succeeded.contents, this.denied.contents));
      }
    }
    /// <summary>
    /// Entry step that decides whether this handler applies. It proceeds only when the context
    /// holds a resource whose runtime type is TResource; otherwise it returns the handler's static
    /// skipped result without looking at any requirement.
    /// </summary>
    [System.Serializable]
    internal sealed class HandleContextResource<TRequirement, TResource> : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerResult>> where TRequirement : Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement
    {
      public Morph.Server.FSLogic.Authorization.AuthorizationHandler<TRequirement, TResource> @this;
      public Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerContext context;
      public override Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
      {
        // An F# None option is represented as null, so the null check below separates None from
        // Some.
        Microsoft.FSharp.Core.FSharpOption<object> resourceOption = this.context.resource;
        if (resourceOption != null)
        {
          object resourceValue = resourceOption.Value;
          // A resource of another type skips this handler instead of failing, which lets handlers
          // for different resource types share one context.
          if (Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<TResource>(resourceValue))
          {
            TResource typedResource = (TResource) resourceValue;
            // Fresh cells per invocation, so concurrent or repeated runs of the same handler never
            // share outcome lists.
            Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>> succeeded = new Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>>(Microsoft.FSharp.Collections.FSharpList<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement>.Empty);
            Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>> denied = new Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>>(Microsoft.FSharp.Collections.FSharpList<System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>.Empty);
            Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] allRequirements = this.context.requirements;
            // OfType keeps only requirements that are TRequirement and preserves their order. For
            // example, [R1, X, R2] with X of another type yields R1 and then R2.
            System.Collections.Generic.IEnumerable<TRequirement> matchingRequirements = System.Linq.Enumerable.OfType<TRequirement>(allRequirements);
            // Taken before the task is built so that the loop, the guard and the finally step all
            // share this one enumerator.
            System.Collections.Generic.IEnumerator<TRequirement> requirementEnumerator = matchingRequirements.GetEnumerator();
            // Order of steps: the loop runs inside tryFinally with DisposeEnumerator as the
            // finally part, and combine then runs BuildHandlerResult once that has finished.
            return Ply.TplPrimitives.combine<Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerResult>(Ply.TplPrimitives.tryFinally<Microsoft.FSharp.Core.Unit>(new HandlerWorkflow.EnumerateRequirements<TRequirement, TResource>(this.@this, this.context, typedResource, succeeded, denied, requirementEnumerator), new HandlerWorkflow.DisposeEnumerator<TRequirement>(requirementEnumerator)), new HandlerWorkflow.BuildHandlerResult(succeeded, denied));
          }
        }
        // Fails when the static state of AuthorizationHandler has not finished initializing, so
        // skippedHandlerResult is never read before it has been set.
        if (Morph.Server.FSLogic.Authorization.AuthorizationHandler<TRequirement, TResource>.initState < 1)
          Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
        // Covers both a missing resource and a resource of the wrong type, returning the shared
        // skipped result as a completed Ply.
        return new Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationHandlerResult>(Morph.Server.FSLogic.Authorization.AuthorizationHandler<TRequirement, TResource>.skippedHandlerResult);
      }
    }
  }
}
