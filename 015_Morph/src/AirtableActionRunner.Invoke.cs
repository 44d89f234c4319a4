// The RunWithDriver bodies that AirtableActionRunner.cs calls.
using Morph.CSContracts.Commands;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Airtable;
using Morph.DataDrivers.Integrators;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class AirtableActionRunner
{
    /// <summary>
    /// Reads the table with the action's filter, row limit and columns.
    /// </summary>
    internal static Ply.Ply<ActionResult> RunWithDriver(EvaluationContext context, ImportAirtableAction action, CancellationToken token, AirtableDriver driver)
    {
        var parameters = context.Model.Parameters;
        Task<Field[]> read = driver.GetTableData(
            action.TableName.GetTextValue(parameters, action.FirstInput),
            action.UseTopRows ? action.TopRows.GetIntValue(parameters, action.FirstInput) : null,
            action.UseFilter ? action.Filter : null,
            action.ImportAllColumns ? null : action.ColumnNames,
            action.ImportSystemId,
            action.ImportSystemTimestamp,
            action.EnforceResultTableSchema,
            token);
        TaskAwaiter<Field[]> awaiter = read.GetAwaiter();
        TaskAwaiter<Field[]> done = awaiter;
        return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, FSharpFunc<Unit, Ply.Ply<ActionResult>>.FromConverter(_ => ToImportResult(action, done.GetResult())));
    }

    /// <summary>
    /// Creates the input rows as new records of the table.
    /// </summary>
    internal static Ply.Ply<ActionResult> RunWithDriver(EvaluationContext context, ExportAirtableAction action, CancellationToken token, AirtableDriver driver)
    {
        Task<CommandResult> create = driver.CreateRecords(
            action.TableName.GetTextValue(context.Model.Parameters, action.FirstInput),
            !action.DisableAutomaticTypecast,
            action.FirstInput.Dataset,
            action.ColumnMappingMode,
            action.ColumnMappings,
            token);
        return Await(create, ToCommandResult);
    }

    /// <summary>
    /// Updates or deletes the records whose ids the row ids column holds.
    /// </summary>
    internal static Ply.Ply<ActionResult> RunWithDriver(EvaluationContext context, AirtableCommandAction action, CancellationToken token, AirtableDriver driver)
    {
        string tableName = action.TableName.GetTextValue(context.Model.Parameters, action.FirstInput);
        Dataset dataset = action.FirstInput.Dataset;
        AirtableCommandUpdate update = action.UpdateCommand;
        Task<CommandResult> run = action.CommandType == AirtableCommandType.Update
            ? driver.UpdateRecords(tableName, !update.DisableAutomaticTypecast, update.RemoveNotUpdatedRowValues, dataset, update.ColumnMappingMode, update.ColumnMappings, action.RowIdsColumnName, token)
            : driver.DeleteRecords(tableName, dataset, action.RowIdsColumnName, token);
        return Await(run, ToCommandResultWithWarnings);
    }

    private static Ply.Ply<ActionResult> Await(Task<CommandResult> task, System.Func<CommandResult, Ply.Ply<ActionResult>> toResult)
    {
        TaskAwaiter<CommandResult> awaiter = task.GetAwaiter();
        TaskAwaiter<CommandResult> done = awaiter;
        return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<CommandResult>, CommandResult>(ref awaiter, FSharpFunc<Unit, Ply.Ply<ActionResult>>.FromConverter(_ => toResult(done.GetResult())));
    }
}
