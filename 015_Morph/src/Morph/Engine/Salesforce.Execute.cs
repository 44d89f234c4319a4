// The three execute steps the Salesforce runners hand the driver to, which stood nowhere: the import runs the
// action's SOQL statement (Custom SOQL, parameters inserted) or the query built from its object, fields and filter
// (SalesforceQueryBuilder.FromQuery) and gives the columns as new fields (run); the export inserts the input's rows
// into the object; the command updates (or upserts) them, or deletes the records of the id column; both give the
// driver's command result (toActionResult, toCommandActionResult).
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Exceptions;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.Salesforce;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

namespace Morph.Engine
{
    internal static partial class Salesforce
    {
        private static Ply<ActionResult> Then<T>(Task<T> task, System.Func<T, Ply<ActionResult>> next)
        {
            TaskAwaiter<T> awaiter = task.GetAwaiter();
            TaskAwaiter<T> held = awaiter;
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<T>, T>(ref awaiter, FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(_ => next(held.GetResult())));
        }

        internal static Ply<ActionResult> execute(EvaluationContext context, ImportSalesforceAction action, CancellationToken token, SalesforceDriver driver)
        {
            var parameters = action.Module.Parameters;
            Task<Field[]> fields = action.Mode == ImportSalesforceMode.CustomSOQL
                ? driver.ExecuteQuery(parameters.InsertInText(action.Statement, true, null), action.CustomSoqlParseObjects, token)
                : driver.ExecuteQuery(SalesforceQueryBuilder.FromQuery(action.Query, parameters, action.FirstInput), token);
            return Then(fields, f => run(action, f));
        }

        internal static Ply<ActionResult> execute(EvaluationContext context, ExportSalesforceAction action, CancellationToken token, SalesforceDriver driver)
        {
            string objectName = action.ObjectName.GetTextValue(action.Module.Parameters, action.FirstInput);
            return Then(driver.InsertRecords(objectName, action.FirstInput.Dataset, action.ColumnMappingMode, action.ColumnMappings, action.ResultHandlingOption, null, token), toActionResult);
        }

        internal static Ply<ActionResult> execute(EvaluationContext context, SalesforceCommandAction action, CancellationToken token, SalesforceDriver driver)
        {
            string objectName = action.ObjectName.GetTextValue(action.Module.Parameters, action.FirstInput);
            Dataset input = action.FirstInput.Dataset;
            Task<CommandResult> done;
            switch (action.CommandType)
            {
                case SalesforceCommandType.Update:
                    var update = action.CommandUpdate;
                    done = driver.UpdateRecords(objectName, input, update.ColumnMappingMode, update.ColumnMappings, update.ResultHandlingOption, null, update.RecordIdsColumnName, update.Mode, token);
                    break;
                case SalesforceCommandType.Delete:
                    var delete = action.CommandDelete;
                    done = driver.DeleteRecords(objectName, input, delete.RecordIdsColumnName, delete.ErrorHandlingOption, token);
                    break;
                default:
                    throw new UnsupportedEnumValueException(action.CommandType);
            }
            return Then(done, toCommandActionResult);
        }
    }
}
