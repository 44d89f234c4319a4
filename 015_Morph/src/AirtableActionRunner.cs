/*
 * Runs the Airtable import, export and command actions as tasks. Each runner reads the
 * cancellation token, gets the Airtable connector for the action from the evaluation context and
 * wraps it in a new driver. It then runs the RunWithDriver overload for that action type and
 * disposes the driver in a finally step. The To*Result helpers build an ActionResult from import
 * fields or a command result and wrap it in an already-completed Ply.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.Airtable;
using Morph.DataDrivers.Integrators;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

internal static partial class AirtableActionRunner
{
    /// <summary>
    /// Keeps only the fields produced by action.NewFields; the string and Warning arrays are left
    /// empty and the last argument is null.
    /// </summary>
    internal static Ply.Ply<ActionResult> ToImportResult(ImportAirtableAction action, Field[] fields)
    {
        return new Ply.Ply<ActionResult>(new ActionResult(action.NewFields(fields), Array.Empty<string>(), Array.Empty<Warning>(), null));
    }

    internal static Task<ActionResult> RunImportAirtableAsync(EvaluationContext context, ImportAirtableAction action)
    {
        // runAsTask turns the Ply computation into a Task, so the connector lookup and driver
        // creation happen inside that computation rather than before it.
        return TplPrimitives.runAsTask<ActionResult>(FSharpFunc<Unit, Ply.Ply<ActionResult>>.FromConverter(_ =>
        {
            CancellationToken token = context.CancellationToken;
            AirtableDataConnector connector = context.RequireConnector<AirtableDataConnector>(action);
            AirtableDriver driver = new AirtableDriver(connector);
            // tryFinally disposes the driver once RunWithDriver has finished, whether it completes
            // or throws, including when it completes asynchronously.
            return TplPrimitives.tryFinally<ActionResult>(
                FSharpFunc<Unit, Ply.Ply<ActionResult>>.FromConverter(__ => RunWithDriver(context, action, token, driver)),
                FSharpFunc<Unit, Unit>.FromConverter(__ =>
                {
                    driver.Dispose();
                    // Returning null stands for F# unit, which the finally delegate must return.
                    return null;
                }));
        }));
    }

    internal static Ply.Ply<ActionResult> ToCommandResult(CommandResult result)
    {
        return new Ply.Ply<ActionResult>(new ActionResult(result.Dataset.Fields, Array.Empty<string>(), Array.Empty<Warning>(), null));
    }

    /// <summary>
    /// The body matches RunImportAirtableAsync; only the action type, and so the RunWithDriver
    /// overload, differs.
    /// </summary>
    internal static Task<ActionResult> RunExportAirtableAsync(EvaluationContext context, ExportAirtableAction action)
    {
        return TplPrimitives.runAsTask<ActionResult>(FSharpFunc<Unit, Ply.Ply<ActionResult>>.FromConverter(_ =>
        {
            CancellationToken token = context.CancellationToken;
            AirtableDataConnector connector = context.RequireConnector<AirtableDataConnector>(action);
            AirtableDriver driver = new AirtableDriver(connector);
            return TplPrimitives.tryFinally<ActionResult>(
                FSharpFunc<Unit, Ply.Ply<ActionResult>>.FromConverter(__ => RunWithDriver(context, action, token, driver)),
                FSharpFunc<Unit, Unit>.FromConverter(__ =>
                {
                    driver.Dispose();
                    return null;
                }));
        }));
    }

    internal static Ply.Ply<ActionResult> ToCommandResultWithWarnings(CommandResult result)
    {
        // Unlike ToCommandResult, this copies the command's warning strings into the result
        // instead of leaving that slot empty.
        string[] warnings = result.Warnings;
        return new Ply.Ply<ActionResult>(new ActionResult(result.Dataset.Fields, warnings, Array.Empty<Warning>(), null));
    }

    /// <summary>
    /// The body matches the import and export runners; the AirtableCommandAction selects its own
    /// RunWithDriver overload.
    /// </summary>
    internal static Task<ActionResult> RunAirtableCommandAsync(EvaluationContext context, AirtableCommandAction action)
    {
        return TplPrimitives.runAsTask<ActionResult>(FSharpFunc<Unit, Ply.Ply<ActionResult>>.FromConverter(_ =>
        {
            CancellationToken token = context.CancellationToken;
            AirtableDataConnector connector = context.RequireConnector<AirtableDataConnector>(action);
            AirtableDriver driver = new AirtableDriver(connector);
            return TplPrimitives.tryFinally<ActionResult>(
                FSharpFunc<Unit, Ply.Ply<ActionResult>>.FromConverter(__ => RunWithDriver(context, action, token, driver)),
                FSharpFunc<Unit, Unit>.FromConverter(__ =>
                {
                    driver.Dispose();
                    return null;
                }));
        }));
    }
}
