namespace App.Connectors
{
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Core;
  using Morph.Server.FSLogic.Models.AuthorizationModels;

  /// <summary>
  /// The workflow of a handler that needs no resource: every requirement of its type in the
  /// context is checked, one after another, and recorded as succeeded or denied, as the handler
  /// workflow with a resource does once its resource matched.
  /// </summary>
  [System.Serializable]
  internal sealed class AuthorizationRequirementWorkflow<TRequirement> : FSharpFunc<Unit, Ply.Ply<AuthorizationHandlerResult>> where TRequirement : IAuthorizationRequirement
  {
    internal readonly Morph.Server.FSLogic.Authorization.AuthorizationHandler<TRequirement> handler;
    internal readonly AuthorizationHandlerContext context;

    internal AuthorizationRequirementWorkflow(Morph.Server.FSLogic.Authorization.AuthorizationHandler<TRequirement> handler, AuthorizationHandlerContext context)
    {
      this.handler = handler;
      this.context = context;
    }

    public override Ply.Ply<AuthorizationHandlerResult> Invoke(Unit unitVar)
    {
      var succeeded = new FSharpRef<FSharpList<IAuthorizationRequirement>>(FSharpList<IAuthorizationRequirement>.Empty);
      var denied = new FSharpRef<FSharpList<System.Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>>(FSharpList<System.Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>.Empty);
      var requirements = System.Linq.Enumerable.OfType<TRequirement>(this.context.requirements).GetEnumerator();
      return Ply.TplPrimitives.combine<AuthorizationHandlerResult>(
        Ply.TplPrimitives.tryFinally<Unit>(
          FuncConvert.FromFunc<Unit, Ply.Ply<Unit>>(_ =>
            Ply.TplPrimitives.whileLoop(new HandlerWorkflow.EnumeratorMoveNext<TRequirement>(requirements), new CheckCurrent(this, succeeded, denied, requirements))),
          new HandlerWorkflow.DisposeEnumerator<TRequirement>(requirements)),
        new HandlerWorkflow.BuildHandlerResult(succeeded, denied));
    }

    [System.Serializable]
    internal sealed class CheckCurrent : FSharpFunc<Unit, Ply.Ply<Unit>>
    {
      internal readonly AuthorizationRequirementWorkflow<TRequirement> workflow;
      internal readonly FSharpRef<FSharpList<IAuthorizationRequirement>> succeeded;
      internal readonly FSharpRef<FSharpList<System.Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>> denied;
      internal readonly System.Collections.Generic.IEnumerator<TRequirement> requirements;

      internal CheckCurrent(AuthorizationRequirementWorkflow<TRequirement> workflow, FSharpRef<FSharpList<IAuthorizationRequirement>> succeeded,
        FSharpRef<FSharpList<System.Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>> denied, System.Collections.Generic.IEnumerator<TRequirement> requirements)
      {
        this.workflow = workflow;
        this.succeeded = succeeded;
        this.denied = denied;
        this.requirements = requirements;
      }

      public override Ply.Ply<Unit> Invoke(Unit unitVar)
      {
        var req = this.requirements.Current;
        var awt = this.workflow.handler.HandleRequirementAsync(this.workflow.context, req).ConfigureAwait(false).GetAwaiter();
        if (awt.IsCompleted)
        {
          return HandlerWorkflow.RecordRequirementResult(req, this.succeeded, this.denied, awt.GetResult());
        }

        return Ply.TplPrimitives.Binder<Unit>.Await<System.Runtime.CompilerServices.ConfiguredTaskAwaitable<RequirementResult>.ConfiguredTaskAwaiter, RequirementResult>(
          ref awt, new HandlerWorkflow.RequirementAwaiterClosure<TRequirement>(this.succeeded, this.denied, req, awt));
      }
    }
  }
}
