/*
 * Runs a Dropbox command action as a task and packages its outcome as an ActionResult.
 * RunCommandAsync resolves the Dropbox connector from the evaluation context, builds a driver over
 * it and the session's file pool, and runs ExecuteCommand. WrapCommandResult turns the fields a
 * command leaves into a finished result with no messages or warnings.
 */
using System;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Dropbox;
using Morph.Engine;

using ActionResult = Morph.Engine.Types.ActionResult;
using Warning = Morph.CSContracts.Errors.Warning;
using Field = Morph.FSContracts.Field;

internal static partial class DropboxCommandRunner
{
    internal static Ply.Ply<ActionResult> WrapCommandResult(DropboxCommandAction action, Field[] fields)
    {
        // Only ListFiles builds new fields from the action; every other command passes the
        // incoming fields through unchanged.
        var resultFields = action.CommandType == DropboxCommandType.ListFiles
            ? action.NewFields(fields)
            : fields;

        return new Ply.Ply<ActionResult>(
            new ActionResult(resultFields, Array.Empty<string>(), Array.Empty<Warning>(), null));
    }

    internal static Task<ActionResult> RunCommandAsync(EvaluationContext context, DropboxCommandAction action)
    {
        return Ply.TplPrimitives.runAsTask<ActionResult>(FuncConvert.FromFunc<Ply.Ply<ActionResult>>(() =>
        {
            var cancel = context.CancellationToken;
            var connector = context.RequireConnector<DropboxDataConnector>(
                action);
            var driver = new DropboxDriver(connector, context.RunSessionConfig.FileSessionPool);

            // tryFinally disposes the driver whether ExecuteCommand completes or throws.
            return Ply.TplPrimitives.tryFinally<ActionResult>(
                FuncConvert.FromFunc<Ply.Ply<ActionResult>>(() => ExecuteCommand(context, action, cancel, driver)),
                FuncConvert.FromAction(() => driver.Dispose()));
        }));
    }
}
