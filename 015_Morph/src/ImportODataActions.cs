/*
 * Runs an OData import action and works out the fields it produces. ExecuteAsync turns an
 * ActionExecutionClosure into a task. When that closure runs, it reads the context's cancellation
 * token, resolves the action's connector as either an OData or a web-location connector, and
 * builds an ODataDriver from it. It then runs ExecuteActionClosure under a try/finally whose
 * cleanup step is a DriverDisposer holding that same driver. BuildActionResult does not run the
 * action; it only computes the output fields.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.OData;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;
using System;
using System.Threading.Tasks;


static partial class ImportODataActions {


  /// <summary>
  /// Builds the result of the action. ImportEntity, ImportEntities and ImportEntityAttributes all derive their output through
  /// NewFields, and any other command type passes the incoming fields through unchanged. No output
  /// names or warnings are reported.
  /// </summary>
  internal static Ply.Ply<ActionResult> BuildActionResult (ImportODataAction v, Field[] ad) {
    Field[] fs;
    switch (v.CommandType) {
      case ImportODataCommandType.ImportEntity:
        fs = v.NewFields(ad);
        break;
      case ImportODataCommandType.ImportEntities:
        fs = v.NewFields(ad);
        break;
      case ImportODataCommandType.ImportEntityAttributes:
        fs = v.NewFields(ad);
        break;
      default:
        fs = ad;
        break;
    }
    // Nothing here is asynchronous, so the finished result is wrapped directly in a completed Ply
    // value.
    return new Ply.Ply<ActionResult>(new ActionResult(fs, Array.Empty<string>(), Array.Empty<Warning>(), null));
  }

  /// <summary>
  /// Connector lookup and driver creation are not done in this method; they happen inside the
  /// closure that runAsTask invokes.
  /// </summary>
  internal static Task<ActionResult> ExecuteAsync (EvaluationContext v, ImportODataAction ad) {
    return TplPrimitives.runAsTask<ActionResult>(new ActionExecutionClosure(v, ad));
  }

  /// <summary>
  /// The body of the try/finally, built once the driver exists. When invoked with unit, it hands
  /// the action, token and driver to ExecuteWithDriver.
  /// </summary>
  [Serializable]
  internal sealed class ExecuteActionClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>> {
    public readonly ImportODataAction Action;

    public readonly System.Threading.CancellationToken Cancellation;

    /// <summary>
    /// This is the same driver instance the paired DriverDisposer receives, so the body and the
    /// cleanup step act on one object.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public readonly ODataDriver Driver;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ExecuteActionClosure (ImportODataAction v, System.Threading.CancellationToken ad, ODataDriver @as) {
      this.Action = v;
      this.Cancellation = ad;
      this.Driver = @as;
    }

    public override Ply.Ply<ActionResult> Invoke (Unit v) {
      return ImportODataActions.ExecuteWithDriver(this.Action, this.Cancellation, this.Driver);
    }
  }

  /// <summary>
  /// The outer execution step. It holds the evaluation context so that reading the token and
  /// resolving the connector wait until runAsTask invokes it.
  /// </summary>
  [Serializable]
  internal sealed class ActionExecutionClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>> {
    public readonly EvaluationContext Context;

    public readonly ImportODataAction Action;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ActionExecutionClosure (EvaluationContext v, ImportODataAction ad) {
      this.Context = v;
      this.Action = ad;
    }

    public override Ply.Ply<ActionResult> Invoke (Unit v) {
      // The token is read once here and passed by value into the body closure.
      System.Threading.CancellationToken ad = this.Context.CancellationToken;
      // RequireConnector resolves the action's connector to one of two connector types, and the
      // ODataDriver constructor takes this two-way choice as it is.
      FSharpChoice<Morph.CSContracts.DataConnectors.MicrosoftODataConnector, Morph.CSContracts.DataConnectors.WebLocationDataConnector> @as = this.Context.RequireConnector<Morph.CSContracts.DataConnectors.MicrosoftODataConnector, Morph.CSContracts.DataConnectors.WebLocationDataConnector>(this.Action);
      ODataDriver by = new ODataDriver(@as);
      // The driver is built before tryFinally is entered, so a DriverDisposer exists only if
      // construction succeeded. If RequireConnector or the constructor throws, no cleanup step is
      // registered.
      return TplPrimitives.tryFinally<ActionResult>(new ExecuteActionClosure(this.Action, ad, by), new DriverDisposer(by));
    }
  }

  [Serializable]
  internal sealed partial class DriverDisposer : FSharpFunc<Unit, Unit> {
    /// <summary>
    /// Holds the driver created in ActionExecutionClosure.Invoke, for use by the finally step.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public readonly ODataDriver Driver;

    [System.Diagnostics.DebuggerNonUserCode]
    internal DriverDisposer (ODataDriver v) {
      this.Driver = v;
    }
  }

  [Serializable]
  internal sealed partial class AwaitFieldsContinuation : FSharpFunc<Unit, Ply.Ply<ActionResult>> {
    /// <summary>
    /// Pairs the action with an awaiter for a pending Field[] task, so a later step can resume with
    /// the action once those fields are ready.
    /// </summary>
    public readonly ImportODataAction Action;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public readonly System.Runtime.CompilerServices.TaskAwaiter<Field[]> Awaiter;

    [System.Diagnostics.DebuggerNonUserCode]
    internal AwaitFieldsContinuation (ImportODataAction v, System.Runtime.CompilerServices.TaskAwaiter<Field[]> ad) {
      this.Action = v;
      this.Awaiter = ad;
    }
  }
}
