/*
 * Runs Salesforce import, export and command actions. Each runs as a Ply computation that
 * runAsTask turns into a Task. It resolves a Salesforce data connector from the evaluation
 * context, opens a SalesforceDriver over it, and passes both to the execute overload matching the
 * action type. The driver is disposed in a finally step once that computation ends. Two helpers
 * turn a CommandResult into an ActionResult, and run builds a result from input fields without
 * opening any driver.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.Salesforce;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

namespace Morph.Engine
{
    internal static partial class Salesforce
    {
        /// <summary>
        /// Builds the result directly from the supplied fields through the action's NewFields, with
        /// empty warning arrays and a null final argument, so no connector or driver is involved.
        /// </summary>
        internal static Ply<ActionResult> run(ImportSalesforceAction a, Field[] b)
        {
            return new Ply<ActionResult>(new ActionResult(a.NewFields(b), new string[0], new Warning[0], null));
        }

        internal static Task<ActionResult> runAsync(EvaluationContext context, ImportSalesforceAction action)
        {
            // The body is a Ply thunk, so the connector lookup and driver creation happen only
            // when runAsTask starts it, and the cancellation token is read from the context at
            // that moment.
            return TplPrimitives.runAsTask(FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(_ =>
            {
                Project project = context.Project;
                CancellationToken token = context.CancellationToken;
                DataConnectorCollection connectors = context.RunSessionConfig.SharedConnectorSet;
                // The connector is resolved from the session's shared connector set, the project's
                // own connectors and the module parameters. A throw here or in the driver
                // constructor happens before tryFinally, so nothing is disposed in that case.
                SalesforceDataConnector target = action.DataConnectorDefinition.GetDataConnector<SalesforceDataConnector>(connectors, project.DataConnectors, action.Module.Parameters);
                var disposable = new SalesforceDriver(target);
                // tryFinally disposes the driver after execute's computation completes, including
                // when it faults, so nothing that outlives this task may keep using the driver.
                return TplPrimitives.tryFinally(
                    FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(__ => execute(context, action, token, disposable)),
                    FSharpFunc<Unit, Unit>.FromConverter(__ => { ((IDisposable)disposable).Dispose(); return null; }));
            }));
        }

        internal static Ply<ActionResult> toActionResult(CommandResult s)
        {
            // The CommandResult's string warnings fill the first warning slot, the typed Warning
            // array stays empty, and the fields come straight from the result dataset.
            string[] warnings = s.Warnings;
            return new Ply<ActionResult>(new ActionResult(s.Dataset.Fields, warnings, new Warning[0], null));
        }

        /// <summary>
        /// Same connector resolution and dispose-in-finally sequence as the import overload; only
        /// the execute overload picked by the action type differs.
        /// </summary>
        internal static Task<ActionResult> runAsync(EvaluationContext context, ExportSalesforceAction action)
        {
            return TplPrimitives.runAsTask(FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(_ =>
            {
                Project project = context.Project;
                CancellationToken token = context.CancellationToken;
                DataConnectorCollection connectors = context.RunSessionConfig.SharedConnectorSet;
                SalesforceDataConnector target = action.DataConnectorDefinition.GetDataConnector<SalesforceDataConnector>(connectors, project.DataConnectors, action.Module.Parameters);
                var disposable = new SalesforceDriver(target);
                return TplPrimitives.tryFinally(
                    FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(__ => execute(context, action, token, disposable)),
                    FSharpFunc<Unit, Unit>.FromConverter(__ => { ((IDisposable)disposable).Dispose(); return null; }));
            }));
        }

        /// <summary>
        /// Gives the same output shape as toActionResult: dataset fields plus string warnings, with
        /// no typed warnings.
        /// </summary>
        internal static Ply<ActionResult> toCommandActionResult(CommandResult s)
        {
            string[] warnings = s.Warnings;
            return new Ply<ActionResult>(new ActionResult(s.Dataset.Fields, warnings, new Warning[0], null));
        }

        /// <summary>
        /// Command actions follow the same resolve, create driver, execute, then dispose sequence
        /// as import and export.
        /// </summary>
        internal static Task<ActionResult> runAsync(EvaluationContext context, SalesforceCommandAction action)
        {
            return TplPrimitives.runAsTask(FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(_ =>
            {
                Project project = context.Project;
                CancellationToken token = context.CancellationToken;
                DataConnectorCollection connectors = context.RunSessionConfig.SharedConnectorSet;
                SalesforceDataConnector target = action.DataConnectorDefinition.GetDataConnector<SalesforceDataConnector>(connectors, project.DataConnectors, action.Module.Parameters);
                var disposable = new SalesforceDriver(target);
                return TplPrimitives.tryFinally(
                    FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(__ => execute(context, action, token, disposable)),
                    FSharpFunc<Unit, Unit>.FromConverter(__ => { ((IDisposable)disposable).Dispose(); return null; }));
            }));
        }
    }
}
