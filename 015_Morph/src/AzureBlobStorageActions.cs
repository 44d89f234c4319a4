/*
 * Resolves output fields for Azure Blob Storage command actions and runs those commands as .NET
 * tasks. ResolveCommandFields answers at once, without any asynchronous work. ExecuteCommandAsync
 * passes an AzureBlobStorageExecution closure to Ply's runAsTask. When that closure is invoked, it
 * looks up the connector through the evaluation context and builds a driver over the run session's
 * file session pool and the connector's default partition. It then runs RunCommand inside
 * tryFinally, so the AzureBlobStorageDriverDisposer closure holding that same driver runs after
 * the command, whether the command returns or throws.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Ply;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Morph.FSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.AzureBlobStorage;
using Morph.Engine;
using Morph.Engine.Types;

internal static partial class AzureBlobStorageActions {
  /// <returns>Asynchronous computation (in sync.)</returns>
  internal static global::Ply.Ply<ActionResult> ResolveCommandFields(AzureBlobStorageCommandAction action, Field[] fields) {
    Field[] resultFields;
    // Only the listings (new columns) pass their fields through the action's NewFields. Every other
    // command returns the driver's fields unchanged.
    switch (action.CommandType) {
    case global::Morph.CSContracts.AzureBlobStorageCommandType.ListFiles:
    case global::Morph.CSContracts.AzureBlobStorageCommandType.ListFolders:
      resultFields = (action.NewFields(fields));
      break;
    default:
      resultFields = fields;
      break; }
    // The result is wrapped in an already-completed Ply, so awaiting it never suspends. It reports
    // no names and no warnings, and its last argument is null.
    return (new Ply<ActionResult>(new ActionResult(resultFields, new string[] {}, new Warning[] {}, null)));
  }

  /// <returns>Asynchronous computation (in .NET task.)</returns>
  internal static global::System.Threading.Tasks.Task<ActionResult> ExecuteCommandAsync(EvaluationContext context, AzureBlobStorageCommandAction action) {
    // The connector lookup and driver creation happen only when runAsTask invokes the closure, not
    // when this method is called.
    return (global::Ply.TplPrimitives.runAsTask<ActionResult>(new AzureBlobStorageActions.AzureBlobStorageExecution(context, action)));
  }

  /// <summary>
  /// Body closure for tryFinally. Invoke forwards the captured context, action, token and driver to
  /// RunCommand, so RunCommand works on the same driver instance that the disposer holds.
  /// </summary>
  [global::System.Serializable]
  internal sealed class AzureBlobStorageRunContinuation : FSharpFunc<Unit, Ply<ActionResult>> {
    public EvaluationContext Context;
    public AzureBlobStorageCommandAction Action;
    public global::System.Threading.CancellationToken Token;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public AzureBlobStorageDriver Driver;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal AzureBlobStorageRunContinuation(EvaluationContext context, AzureBlobStorageCommandAction action, global::System.Threading.CancellationToken token, AzureBlobStorageDriver driver) {
      this.Context = context;
      this.Action = action;
      this.Token = token;
      this.Driver = driver;
    }

    public override Ply<ActionResult> Invoke(Unit unit) {
      return (AzureBlobStorageActions.RunCommand(this.Context, this.Action, this.Token, this.Driver));
    }
  }

  /// <summary>
  /// Outer closure given to runAsTask. Invoke reads the token, connector and session pool from the
  /// context at the moment the task starts running.
  /// </summary>
  [global::System.Serializable]
  internal sealed class AzureBlobStorageExecution : FSharpFunc<Unit, Ply<ActionResult>> {
    public EvaluationContext Context;
    public AzureBlobStorageCommandAction Action;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal AzureBlobStorageExecution(EvaluationContext context, AzureBlobStorageCommandAction action) {
      this.Context = context;
      this.Action = action;
    }

    public override Ply<ActionResult> Invoke(Unit unit) {
      global::System.Threading.CancellationToken token = this.Context.CancellationToken;
      // The connector is resolved per action, so each action gets the connector that the context
      // associates with it.
      AzureBlobStorageDataConnector connector = this.Context.GetConnector<AzureBlobStorageDataConnector>(this.Action);
      // A new driver is created for each execution and is not shared with other runs.
      AzureBlobStorageDriver driver = new global::Morph.DataDrivers.AzureBlobStorage.AzureBlobStorageDriver(connector, this.Context.RunSessionConfig.FileSessionPool, connector.DefaultPartition);
      // The same driver reference goes to both closures, so the finally step acts on exactly the
      // instance that RunCommand used.
      return (global::Ply.TplPrimitives.tryFinally<ActionResult>(new AzureBlobStorageRunContinuation(this.Context, this.Action, token, driver), new AzureBlobStorageDriverDisposer(driver)));
    }
  }

  [global::System.Serializable]
  internal sealed partial class AzureBlobStorageDriverDisposer : FSharpFunc<Unit, Unit> {
    /// <summary>
    /// The driver built in AzureBlobStorageExecution.Invoke, paired with the body closure through
    /// tryFinally.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public AzureBlobStorageDriver Driver;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal AzureBlobStorageDriverDisposer(AzureBlobStorageDriver driver) {
      this.Driver = driver;
    }
  }

  [global::System.Serializable]
  internal sealed partial class AzureBlobStorageFieldsContinuation : FSharpFunc<Unit, Ply<ActionResult>> {
    /// <summary>
    /// State for a step that resumes after a pending Field[] task: the command action and that
    /// task's awaiter.
    /// </summary>
    public AzureBlobStorageCommandAction Action;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::System.Runtime.CompilerServices.TaskAwaiter<Field[]> Awaiter;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal AzureBlobStorageFieldsContinuation(AzureBlobStorageCommandAction action, global::System.Runtime.CompilerServices.TaskAwaiter<Field[]> awaiter) {
      this.Action = action;
      this.Awaiter = awaiter;
    }
  }
}
