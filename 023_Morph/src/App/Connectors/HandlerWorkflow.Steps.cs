namespace App.Connectors
{
  using System.Runtime.CompilerServices;
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Core;
  using Morph.Server.FSLogic.Models.AuthorizationModels;

  // The steps of the handler workflow the other piece names but does not hold: the evaluation of
  // one requirement (the handler's own check, awaited, then recorded), the closures' constructors
  // and the bodies of the two closures that have none.
  internal static partial class HandlerWorkflow
  {
    /// <summary>
    /// Runs the handler's check for one requirement and records its result. A check that has
    /// already completed is recorded at once; otherwise the workflow resumes when it completes.
    /// </summary>
    internal static Ply.Ply<Unit> ProcessRequirement<TRequirement, TResource>(Morph.Server.FSLogic.Authorization.AuthorizationHandler<TRequirement, TResource> @this, AuthorizationHandlerContext context, TResource resource, FSharpRef<FSharpList<IAuthorizationRequirement>> succeeded, FSharpRef<FSharpList<System.Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>> denied, TRequirement req) where TRequirement : IAuthorizationRequirement
    {
      ConfiguredTaskAwaitable<RequirementResult>.ConfiguredTaskAwaiter awt = @this.HandleRequirementAsync(context, req, resource).ConfigureAwait(false).GetAwaiter();
      if (awt.IsCompleted)
      {
        return RecordRequirementResult(req, succeeded, denied, awt.GetResult());
      }

      return Ply.TplPrimitives.Binder<Unit>.Await<ConfiguredTaskAwaitable<RequirementResult>.ConfiguredTaskAwaiter, RequirementResult>(ref awt, new RequirementAwaiterClosure<TRequirement>(succeeded, denied, req, awt));
    }

    internal sealed partial class RequirementAwaiterClosure<TRequirement>
    {
      public override Ply.Ply<Unit> Invoke(Unit unitVar)
      {
        return RecordRequirementResult(this.req, this.succeeded, this.denied, this.awt.GetResult());
      }
    }

    internal sealed partial class HandleCurrentRequirement<TRequirement, TResource>
    {
      internal HandleCurrentRequirement(Morph.Server.FSLogic.Authorization.AuthorizationHandler<TRequirement, TResource> @this, AuthorizationHandlerContext context, TResource resource, FSharpRef<FSharpList<IAuthorizationRequirement>> succeeded, FSharpRef<FSharpList<System.Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>> denied, System.Collections.Generic.IEnumerator<TRequirement> requirementEnumerator)
      {
        this.@this = @this;
        this.context = context;
        this.resource = resource;
        this.succeeded = succeeded;
        this.denied = denied;
        this.RequirementEnumerator = requirementEnumerator;
      }
    }

    internal sealed partial class EnumerateRequirements<TRequirement, TResource>
    {
      internal EnumerateRequirements(Morph.Server.FSLogic.Authorization.AuthorizationHandler<TRequirement, TResource> @this, AuthorizationHandlerContext context, TResource resource, FSharpRef<FSharpList<IAuthorizationRequirement>> succeeded, FSharpRef<FSharpList<System.Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>> denied, System.Collections.Generic.IEnumerator<TRequirement> disposable)
      {
        this.@this = @this;
        this.context = context;
        this.resource = resource;
        this.succeeded = succeeded;
        this.denied = denied;
        this.disposable = disposable;
      }
    }

    internal sealed partial class DisposeEnumerator<TRequirement>
    {
      public override Unit Invoke(Unit unitVar)
      {
        this.disposable?.Dispose();
        return null;
      }
    }
  }
}
