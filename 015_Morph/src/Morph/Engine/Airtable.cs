/*
 * Runs the three Airtable actions (import, export and command) as tasks built from F# function
 * objects and driven by Ply's TplPrimitives. Each entry point hands a Run object to runAsTask. Its
 * Invoke resolves an AirtableDataConnector, creates one AirtableDriver, and joins a Body object
 * and a Dispose object with tryFinally. Each Body forwards the context, action, cancellation token
 * and driver to Airtable.cob. The Continuation classes hold awaiters for pending driver results,
 * and the three Result helpers wrap finished values in an ActionResult.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Ply;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class Airtable
    {
        internal static Ply<global::Morph.Engine.Types.ActionResult> FieldsResult(ImportAirtableAction action, Morph.FSContracts.Field[] fields)
        {
            // Builds an already-completed Ply whose fields come from passing the given fields
            // through the action's NewFields. The messages and warnings are empty and the last
            // argument is null.
            return new Ply<Morph.Engine.Types.ActionResult>(new global::Morph.Engine.Types.ActionResult(action.NewFields(fields), new string[0], new global::Morph.CSContracts.Errors.Warning[0], null));
        }

        [CompilationArgumentCounts(new int[] {1, 1})]
        internal static Task<global::Morph.Engine.Types.ActionResult> Import(EvaluationContext context, ImportAirtableAction action)
        {
            // runAsTask calls ImportRun.Invoke with unit and returns the resulting Ply as a Task.
            // Connector lookup and driver creation therefore happen inside that call rather than
            // here.
            return TplPrimitives.runAsTask<global::Morph.Engine.Types.ActionResult>(new ImportRun(context, action));
        }

        internal static Ply<global::Morph.Engine.Types.ActionResult> DatasetResult(global::Morph.DataDrivers.Integrators.CommandResult result)
        {
            // Only the dataset's fields are returned. The result's own Warnings strings are not
            // carried over, unlike in CommandResultWithWarnings.
            return new Ply<global::Morph.Engine.Types.ActionResult>(new global::Morph.Engine.Types.ActionResult(result.Dataset.Fields, new string[0], new global::Morph.CSContracts.Errors.Warning[0], null));
        }

        [CompilationArgumentCounts(new int[] {1, 1})]
        internal static Task<global::Morph.Engine.Types.ActionResult> Export(EvaluationContext context, ExportAirtableAction action)
        {
            // Same pattern as Import, with ExportRun as the function that runAsTask invokes.
            return TplPrimitives.runAsTask<global::Morph.Engine.Types.ActionResult>(new ExportRun(context, action));
        }

        internal static Ply<global::Morph.Engine.Types.ActionResult> CommandResultWithWarnings(global::Morph.DataDrivers.Integrators.CommandResult result)
        {
            // The driver's warning strings fill the second slot, where the other two helpers put
            // an empty array; the Warning array stays empty.
            string[] item = result.Warnings;
            return new Ply<global::Morph.Engine.Types.ActionResult>(new global::Morph.Engine.Types.ActionResult(result.Dataset.Fields, item, new global::Morph.CSContracts.Errors.Warning[0], null));
        }

        [CompilationArgumentCounts(new int[] {1, 1})]
        internal static Task<global::Morph.Engine.Types.ActionResult> RunCommand(EvaluationContext context, AirtableCommandAction action)
        {
            // Same pattern as Import and Export, with CommandRun as the invoked function.
            return TplPrimitives.runAsTask<global::Morph.Engine.Types.ActionResult>(new CommandRun(context, action));
        }

        /// <summary>
        /// Closure for Export. It holds the context and action until runAsTask invokes it with
        /// unit.
        /// </summary>
        [Serializable]
        internal sealed class ExportRun : FSharpFunc<Unit, Ply<global::Morph.Engine.Types.ActionResult>>
        {
            public EvaluationContext context;
            public ExportAirtableAction action;

            [DebuggerNonUserCode]
            internal ExportRun(EvaluationContext context, ExportAirtableAction action)
            {
                this.context = context;
                this.action = action;
            }

            public override Ply<global::Morph.Engine.Types.ActionResult> Invoke(Unit unit)
            {
                global::Morph.DataDrivers.Airtable.AirtableDriver driver;
                Morph.CSContracts.Project project = context.Model.Project;
                CancellationToken token = context.CancellationToken;
                Morph.CSContracts.DataConnectors.DataConnectorCollection dataConnectorCollection = context.RunSessionConfig.SharedConnectorSet;
                // Resolves the action's connector definition against the run session's shared
                // connector set, the project's data connectors and the module's parameters, and
                // expects an Airtable connector back.
                global::Morph.CSContracts.DataConnectors.AirtableDataConnector connector = action.DataConnectorDefinition.GetDataConnector<global::Morph.CSContracts.DataConnectors.AirtableDataConnector>(dataConnectorCollection, project.DataConnectors, action.Module.Parameters);
                driver = new global::Morph.DataDrivers.Airtable.AirtableDriver(connector);
                // The driver is created before tryFinally, and the same instance goes to both the
                // body and the finally handler. If connector lookup or the driver constructor
                // throws, tryFinally is never reached and no finally handler runs.
                return TplPrimitives.tryFinally<global::Morph.Engine.Types.ActionResult>(new ExportBody(context, action, token, driver), new ExportDispose(driver));
            }
        }

        /// <summary>
        /// Body half of the export tryFinally. The token is read once in ExportRun and stored here
        /// as a struct copy.
        /// </summary>
        [Serializable]
        internal sealed class ExportBody : FSharpFunc<Unit, Ply<global::Morph.Engine.Types.ActionResult>>
        {
            public EvaluationContext context;
            public ExportAirtableAction action;
            public CancellationToken token;

            /// <summary>
            /// The same driver instance that ExportDispose holds, so the body and its finally
            /// handler work on one object.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public global::Morph.DataDrivers.Airtable.AirtableDriver disposable;

            [DebuggerNonUserCode]
            internal ExportBody(EvaluationContext context, ExportAirtableAction action, CancellationToken token, global::Morph.DataDrivers.Airtable.AirtableDriver disposable)
            {
                this.context = context;
                this.action = action;
                this.token = token;
                this.disposable = disposable;
            }

            public override Ply<global::Morph.Engine.Types.ActionResult> Invoke(Unit unit)
            {
                // Hands all captured values to Airtable.cob; C# overload resolution picks the
                // version that takes an ExportAirtableAction.
                return Airtable.cob(context, action, token, disposable);
            }
        }

        [Serializable]
        internal sealed partial class ExportDispose : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// Passed to tryFinally as the finally handler, so it runs after the body's Ply
            /// completes or fails and receives the driver the body used.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public global::Morph.DataDrivers.Airtable.AirtableDriver disposable;

            [DebuggerNonUserCode]
            internal ExportDispose(global::Morph.DataDrivers.Airtable.AirtableDriver disposable)
            {
                this.disposable = disposable;
            }
        }

        [Serializable]
        internal sealed partial class ExportResultContinuation : FSharpFunc<Unit, Ply<global::Morph.Engine.Types.ActionResult>>
        {
            /// <summary>
            /// Holds the awaiter for a pending CommandResult, the same type that DatasetResult and
            /// CommandResultWithWarnings take.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<global::Morph.DataDrivers.Integrators.CommandResult> awt;

            [DebuggerNonUserCode]
            internal ExportResultContinuation(TaskAwaiter<global::Morph.DataDrivers.Integrators.CommandResult> awt)
            {
                this.awt = awt;
            }
        }

        /// <summary>
        /// Closure for Import. It has the same shape as ExportRun but carries an
        /// ImportAirtableAction.
        /// </summary>
        [Serializable]
        internal sealed class ImportRun : FSharpFunc<Unit, Ply<global::Morph.Engine.Types.ActionResult>>
        {
            public EvaluationContext context;
            public ImportAirtableAction action;

            [DebuggerNonUserCode]
            internal ImportRun(EvaluationContext context, ImportAirtableAction action)
            {
                this.context = context;
                this.action = action;
            }

            public override Ply<global::Morph.Engine.Types.ActionResult> Invoke(Unit unit)
            {
                global::Morph.DataDrivers.Airtable.AirtableDriver driver;
                Morph.CSContracts.Project project = context.Model.Project;
                CancellationToken token = context.CancellationToken;
                Morph.CSContracts.DataConnectors.DataConnectorCollection dataConnectorCollection = context.RunSessionConfig.SharedConnectorSet;
                global::Morph.CSContracts.DataConnectors.AirtableDataConnector connector = action.DataConnectorDefinition.GetDataConnector<global::Morph.CSContracts.DataConnectors.AirtableDataConnector>(dataConnectorCollection, project.DataConnectors, action.Module.Parameters);
                driver = new global::Morph.DataDrivers.Airtable.AirtableDriver(connector);
                // Same structure as ExportRun: one driver is shared by ImportBody and
                // ImportDispose through tryFinally.
                return TplPrimitives.tryFinally<global::Morph.Engine.Types.ActionResult>(new ImportBody(context, action, token, driver), new ImportDispose(driver));
            }
        }

        [Serializable]
        internal sealed class ImportBody : FSharpFunc<Unit, Ply<global::Morph.Engine.Types.ActionResult>>
        {
            public EvaluationContext context;
            public ImportAirtableAction action;
            public CancellationToken token;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public global::Morph.DataDrivers.Airtable.AirtableDriver disposable;

            [DebuggerNonUserCode]
            internal ImportBody(EvaluationContext context, ImportAirtableAction action, CancellationToken token, global::Morph.DataDrivers.Airtable.AirtableDriver disposable)
            {
                this.context = context;
                this.action = action;
                this.token = token;
                this.disposable = disposable;
            }

            public override Ply<global::Morph.Engine.Types.ActionResult> Invoke(Unit unit)
            {
                // Forwards to the Airtable.cob version that takes an ImportAirtableAction.
                return Airtable.cob(context, action, token, disposable);
            }
        }

        [Serializable]
        internal sealed partial class ImportDispose : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// The same driver instance that ImportBody holds, kept for the finally step.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public global::Morph.DataDrivers.Airtable.AirtableDriver disposable;

            [DebuggerNonUserCode]
            internal ImportDispose(global::Morph.DataDrivers.Airtable.AirtableDriver disposable)
            {
                this.disposable = disposable;
            }
        }

        [Serializable]
        internal sealed partial class ImportFieldsContinuation : FSharpFunc<Unit, Ply<global::Morph.Engine.Types.ActionResult>>
        {
            /// <summary>
            /// Together with awt, this carries both inputs that FieldsResult takes: the action,
            /// whose NewFields builds the output, and the pending Field array.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ImportAirtableAction action;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<Morph.FSContracts.Field[]> awt;

            [DebuggerNonUserCode]
            internal ImportFieldsContinuation(ImportAirtableAction action, TaskAwaiter<Morph.FSContracts.Field[]> awt)
            {
                this.action = action;
                this.awt = awt;
            }
        }

        [Serializable]
        internal sealed partial class CommandResultContinuation : FSharpFunc<Unit, Ply<global::Morph.Engine.Types.ActionResult>>
        {
            /// <summary>
            /// Awaiter for a pending CommandResult, the type that CommandResultWithWarnings
            /// accepts.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<global::Morph.DataDrivers.Integrators.CommandResult> awt;

            [DebuggerNonUserCode]
            internal CommandResultContinuation(TaskAwaiter<global::Morph.DataDrivers.Integrators.CommandResult> awt)
            {
                this.awt = awt;
            }
        }

        /// <summary>
        /// Closure for RunCommand. It follows the same Run pattern as import and export but carries
        /// an AirtableCommandAction.
        /// </summary>
        [Serializable]
        internal sealed class CommandRun : FSharpFunc<Unit, Ply<global::Morph.Engine.Types.ActionResult>>
        {
            public EvaluationContext context;
            public AirtableCommandAction action;

            [DebuggerNonUserCode]
            internal CommandRun(EvaluationContext context, AirtableCommandAction action)
            {
                this.context = context;
                this.action = action;
            }

            public override Ply<global::Morph.Engine.Types.ActionResult> Invoke(Unit unit)
            {
                global::Morph.DataDrivers.Airtable.AirtableDriver driver;
                Morph.CSContracts.Project project = context.Model.Project;
                CancellationToken token = context.CancellationToken;
                Morph.CSContracts.DataConnectors.DataConnectorCollection dataConnectorCollection = context.RunSessionConfig.SharedConnectorSet;
                global::Morph.CSContracts.DataConnectors.AirtableDataConnector connector = action.DataConnectorDefinition.GetDataConnector<global::Morph.CSContracts.DataConnectors.AirtableDataConnector>(dataConnectorCollection, project.DataConnectors, action.Module.Parameters);
                driver = new global::Morph.DataDrivers.Airtable.AirtableDriver(connector);
                // As in the other Run classes, the driver is built once, before tryFinally, and
                // shared by CommandBody and CommandDispose.
                return TplPrimitives.tryFinally<global::Morph.Engine.Types.ActionResult>(new CommandBody(context, action, token, driver), new CommandDispose(driver));
            }
        }

        [Serializable]
        internal sealed class CommandBody : FSharpFunc<Unit, Ply<global::Morph.Engine.Types.ActionResult>>
        {
            public EvaluationContext context;
            public AirtableCommandAction action;
            public CancellationToken token;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public global::Morph.DataDrivers.Airtable.AirtableDriver disposable;

            [DebuggerNonUserCode]
            internal CommandBody(EvaluationContext context, AirtableCommandAction action, CancellationToken token, global::Morph.DataDrivers.Airtable.AirtableDriver disposable)
            {
                this.context = context;
                this.action = action;
                this.token = token;
                this.disposable = disposable;
            }

            public override Ply<global::Morph.Engine.Types.ActionResult> Invoke(Unit unit)
            {
                // Forwards to the Airtable.cob version that takes an AirtableCommandAction, using
                // the token captured in CommandRun.
                return Airtable.cob(context, action, token, disposable);
            }
        }

        [Serializable]
        internal sealed partial class CommandDispose : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// The same driver instance that CommandBody holds, reached by the finally handler
            /// after the body finishes or fails.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public global::Morph.DataDrivers.Airtable.AirtableDriver disposable;

            [DebuggerNonUserCode]
            internal CommandDispose(global::Morph.DataDrivers.Airtable.AirtableDriver disposable)
            {
                this.disposable = disposable;
            }
        }
    }
}
