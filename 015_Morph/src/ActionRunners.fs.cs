/*
 * Runs database actions (SQL command, export, bulk export, update, delete by keys and delete on a
 * condition) for an evaluation context and reports each one's output fields as an ActionResult.
 * Each async runner packs its context and action into a thunk object and hands it to Ply's
 * runAsTask, which invokes the thunk and exposes its Ply result as a Task. The thunk and
 * state-machine classes only carry that state: the context, the action and, for the awaiter
 * variants, a TaskAwaiter for a pending step. BuildSqlCommandResult and FieldsResult wrap field
 * arrays into already-completed Ply results, while RunDeleteRows works synchronously.
 */
#pragma warning disable 1591

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

internal static partial class ActionRunners {

  /// <summary>
  /// Builds the completed result of a SQL command: a null field array means the command's output
  /// keeps the first input's fields.
  /// </summary>
  internal static Ply.Ply<Morph.Engine.Types.ActionResult> BuildSqlCommandResult(Morph.CSContracts.Actions.SqlCommandAction action, Morph.FSContracts.Field[] fields) {
    Morph.FSContracts.Field[] resultFields;
    if (fields == null) {
      // The first input must be a MetaDataset, or this cast throws InvalidCastException.
      resultFields = ((Morph.CSContracts.MetaDataset)((Morph.CSContracts.Actions.ActionBase)action).FirstInput).Dataset.Fields;
    } else {
      // Given fields are passed through the action's NewFields rather than used directly.
      resultFields = ((Morph.CSContracts.Actions.ActionBase)action).NewFields(fields);
    }
    // Both arrays are empty and the last argument is null, so this result carries fields only,
    // with no names and no warnings.
    return new Ply.Ply<Morph.Engine.Types.ActionResult>(new Morph.Engine.Types.ActionResult(resultFields, Array.Empty<string>(), Array.Empty<Morph.CSContracts.Errors.Warning>(), null));
  }

  /// <summary>
  ///SqlCommandAction EvalAsync: EvaluationContext -> SqlCommandAction -> System.Threading.Tasks.Task`1<ActionResult>
  ///</summary>
  [CompilationArgumentCounts(new int[] { 1, 1 })]
  internal static Task<Morph.Engine.Types.ActionResult> RunSqlCommandAsync(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.SqlCommandAction action) {
    // runAsTask invokes the thunk and wraps the Ply it yields in a Task; the thunk carries the
    // context and the action through that call.
    return Ply.TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new SqlCommandActionThunk(context, action));
  }

  /// <summary>
  /// Same result shape as BuildSqlCommandResult, but the fields are taken exactly as given, with no
  /// fallback for null.
  /// </summary>
  internal static Ply.Ply<Morph.Engine.Types.ActionResult> FieldsResult(Morph.FSContracts.Field[] fields) {
    return new Ply.Ply<Morph.Engine.Types.ActionResult>(new Morph.Engine.Types.ActionResult(fields, Array.Empty<string>(), Array.Empty<Morph.CSContracts.Errors.Warning>(), null));
  }

  [CompilationArgumentCounts(new int[] { 1, 1 })]
  internal static Task<Morph.Engine.Types.ActionResult> RunExportDbAsync(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.ExportDbAction action) {
    // Each of the export, bulk export, update and delete-by-keys runners follows the same pattern:
    // its own thunk type holds the context and the action for runAsTask.
    return Ply.TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new ExportDbThunk(context, action));
  }

  [CompilationArgumentCounts(new int[] { 1, 1 })]
  internal static Task<Morph.Engine.Types.ActionResult> RunBulkExportDbAsync(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.BulkExportDbAction action) {
    return Ply.TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new BulkExportDbThunk(context, action));
  }

  [CompilationArgumentCounts(new int[] { 1, 1 })]
  internal static Task<Morph.Engine.Types.ActionResult> RunUpdateDbAsync(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.UpdateDbAction action) {
    return Ply.TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new UpdateDbThunk(context, action));
  }

  [CompilationArgumentCounts(new int[] { 1, 1 })]
  internal static Task<Morph.Engine.Types.ActionResult> RunDeleteRowsByKeysAsync(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.DeleteDbRowsByKeysAction action) {
    return Ply.TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new DeleteRowsByKeysThunk(context, action));
  }

  [CompilationArgumentCounts(new int[] { 1, 1 })]
  internal static Morph.FSContracts.Field[] RunDeleteRows(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.DeleteDbRowsAction action) {
    // The action must implement IActionWithDataConnector of DbDataConnectorBase; the context
    // resolves the connector from it.
    Morph.CSContracts.DataConnectors.DbDataConnectorBase connector = context.GetConnector<Morph.CSContracts.DataConnectors.DbDataConnectorBase>((Morph.CSContracts.Actions.IActionWithDataConnector<Morph.CSContracts.DataConnectors.DbDataConnectorBase>)action);
    Morph.DataDrivers.Database.DataReaders.DataReaderBase reader = Morph.CSContracts.DataConnectors.DataAccessorsFactory.CreateReader(connector);
    // The driver gets the context's cancellation token, so cancelling the evaluation reaches the
    // delete.
    Morph.DataDrivers.Database.DatabaseDeleteRowsOnConditionDriver driver = new Morph.DataDrivers.Database.DatabaseDeleteRowsOnConditionDriver(reader, context.CancellationToken);
    // The delete receives the model parameters and the first input dataset alongside the action.
    driver.RunDelete(action, context.Model.Parameters, (Morph.CSContracts.MetaDataset)((Morph.CSContracts.Actions.ActionBase)action).FirstInput);
    // The output fields are the first input's fields as they stand, so the schema after the delete
    // matches the input.
    return ((Morph.CSContracts.MetaDataset)((Morph.CSContracts.Actions.ActionBase)action).FirstInput).Dataset.Fields;
  }

  [Serializable]
  internal sealed partial class SqlCommandActionThunk : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
    /// <summary>
    /// Context and Action are set once by the constructor and read when runAsTask invokes the
    /// thunk.
    /// </summary>
    public Morph.Engine.EvaluationContext Context;
    public Morph.CSContracts.Actions.SqlCommandAction Action;

    [DebuggerNonUserCode]
    internal SqlCommandActionThunk(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.SqlCommandAction action) {
      Context = context;
      Action = action;
    }
  }

  [Serializable]
  internal sealed partial class DeleteRowsByKeysThunk : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
    public Morph.Engine.EvaluationContext Context;
    public Morph.CSContracts.Actions.DeleteDbRowsByKeysAction Action;

    [DebuggerNonUserCode]
    internal DeleteRowsByKeysThunk(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.DeleteDbRowsByKeysAction action) {
      Context = context;
      Action = action;
    }
  }

  [Serializable]
  internal sealed partial class UpdateDbStateMachine : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
    public Morph.CSContracts.Actions.UpdateDbAction Action;
    /// <summary>
    /// The awaiter is hidden from the debugger's variable view.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter Awaiter;

    [DebuggerNonUserCode]
    internal UpdateDbStateMachine(Morph.CSContracts.Actions.UpdateDbAction action, TaskAwaiter awaiter) {
      Action = action;
      Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class DeleteRowsByKeysStateMachine : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
    public Morph.CSContracts.Actions.DeleteDbRowsByKeysAction Action;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter Awaiter;

    [DebuggerNonUserCode]
    internal DeleteRowsByKeysStateMachine(Morph.CSContracts.Actions.DeleteDbRowsByKeysAction action, TaskAwaiter awaiter) {
      Action = action;
      Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class FieldsAwaiterThunk : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<Morph.FSContracts.Field[]> Awaiter;

    [DebuggerNonUserCode]
    internal FieldsAwaiterThunk(TaskAwaiter<Morph.FSContracts.Field[]> awaiter) {
      Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class BulkExportDbThunk : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
    public Morph.Engine.EvaluationContext Context;
    public Morph.CSContracts.Actions.BulkExportDbAction Action;

    [DebuggerNonUserCode]
    internal BulkExportDbThunk(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.BulkExportDbAction action) {
      Context = context;
      Action = action;
    }
  }

  [Serializable]
  internal sealed partial class UpdateDbThunk : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
    public Morph.Engine.EvaluationContext Context;
    public Morph.CSContracts.Actions.UpdateDbAction Action;

    [DebuggerNonUserCode]
    internal UpdateDbThunk(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.UpdateDbAction action) {
      Context = context;
      Action = action;
    }
  }

  [Serializable]
  internal sealed partial class BulkExportAwaiterThunk : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
    /// <summary>
    /// The awaiter here waits for a string array rather than fields, unlike the SQL command's
    /// awaiter thunk.
    /// </summary>
    public Morph.CSContracts.Actions.BulkExportDbAction Action;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<string[]> Awaiter;

    [DebuggerNonUserCode]
    internal BulkExportAwaiterThunk(Morph.CSContracts.Actions.BulkExportDbAction action, TaskAwaiter<string[]> awaiter) {
      Action = action;
      Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class SqlCommandAwaiterThunk : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
    /// <summary>
    /// Pairs the SQL command action with an awaiter for a Field array, the same input
    /// BuildSqlCommandResult takes with that action.
    /// </summary>
    public Morph.CSContracts.Actions.SqlCommandAction Action;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TaskAwaiter<Morph.FSContracts.Field[]> Awaiter;

    [DebuggerNonUserCode]
    internal SqlCommandAwaiterThunk(Morph.CSContracts.Actions.SqlCommandAction action, TaskAwaiter<Morph.FSContracts.Field[]> awaiter) {
      Action = action;
      Awaiter = awaiter;
    }
  }

  [Serializable]
  internal sealed partial class ExportDbThunk : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
    public Morph.Engine.EvaluationContext Context;
    public Morph.CSContracts.Actions.ExportDbAction Action;

    [DebuggerNonUserCode]
    internal ExportDbThunk(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.ExportDbAction action) {
      Context = context;
      Action = action;
    }
  }
}
#pragma warning restore 1591
