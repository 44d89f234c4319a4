using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class SshCommandRunner
{
    /// <summary>
    /// Runs the action's commands over SSH through the required SSH connector and blocks until they
    /// finish. The commands are either evaluated as a global formula or taken as text with module
    /// parameters inserted.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
    internal static global::Morph.Engine.Types.ActionResult RunSshCommand(global::Morph.Engine.EvaluationContext evalContext, global::Morph.CSContracts.Actions.SshCommandAction action)
    {
        global::Morph.CSContracts.DataConnectors.SshDataConnector connector = evalContext.RequireConnector<global::Morph.CSContracts.DataConnectors.SshDataConnector>(action);

        global::Morph.DataDrivers.Ssh.SshCommandDriver driver = new global::Morph.DataDrivers.Ssh.SshCommandDriver(connector);

        global::System.Threading.CancellationToken cancellationToken = evalContext.CancellationToken;

        var warnings = new global::System.Collections.Generic.List<string>();

        string commands;

        if (action.UseCalculatedCommands)
        {
            global::System.Tuple<global::Morph.DataServices.Expressions.GlobalFormula, string[]> parsed = global::Morph.Engine.Expressions.Formula.parseGlobalWithWarnings(action, evalContext.Model, action.Commands);
            string[] parseWarnings = parsed.Item2;
            global::Morph.DataServices.Expressions.GlobalFormula formula = parsed.Item1;
            global::Morph.FSContracts.Cell result = formula.Execute.Invoke();
            warnings.AddRange(parseWarnings);
            // Tag 0 is the error case of the cell, and its text becomes the exception message. The
            // parse warnings have already been collected at this point, but they are lost with the
            // throw.
            if (result.Tag == 0) throw new global::System.Exception(((global::Morph.FSContracts.Cell.Error)result).Item);
            commands = result.Content;
        }
        else
        {
            commands = action.Module.Parameters.InsertInText(action.Commands, true, null);
        }

        global::Microsoft.FSharp.Control.FSharpAsync<global::Morph.FSContracts.Field[]> dataSrcAsync = global::Microsoft.FSharp.Control.FSharpAsync.AwaitTask<global::Morph.FSContracts.Field[]>(driver.ExecuteCommandAsync(commands, action.HaltIfExitCodeIsNotZero, action.CaptureOutput, cancellationToken));

        // A timeout of -1 means Async.RunSynchronously waits without limit. Only the cancellation
        // token, which is also passed to the driver, can end the wait early.
        global::Morph.FSContracts.Field[] outputFields = global::Microsoft.FSharp.Control.FSharpAsync.RunSynchronously<global::Morph.FSContracts.Field[]>(dataSrcAsync, global::Microsoft.FSharp.Core.FSharpOption<int>.Some(-1), global::Microsoft.FSharp.Core.FSharpOption<global::System.Threading.CancellationToken>.Some(cancellationToken));

        // Without captured output, the action passes its first input's fields through unchanged.
        global::Morph.FSContracts.Field[] returnedFields = action.CaptureOutput ? outputFields : ((action).FirstInput).Dataset.Fields;

        // Only parse warnings from calculated commands are reported here. The typed warning list
        // is always empty.
        return new global::Morph.Engine.Types.ActionResult(returnedFields, warnings.ToArray(), new global::Morph.CSContracts.Errors.Warning[] { }, null);
    }
}
