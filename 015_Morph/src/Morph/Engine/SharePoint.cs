/*
 * Runs SharePoint list actions for the engine: importing a list into fields, running a list
 * command, and exporting a list. importList resolves the SharePoint connector and builds import
 * options from the action and parameters. It then blocks until the driver's asynchronous load
 * finishes, under the evaluation's cancellation token. executeCommand and exportList instead
 * return a Task started by Ply from builder objects that capture the context and action. The
 * continuation objects carry an awaiter for a pending CommandResult. The two ActionResult helpers
 * wrap a finished CommandResult's fields and warnings into an already completed Ply value.
 */
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.Relational;
using Morph.DataDrivers.SharePoint;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Engine
{
    internal static partial class SharePoint
    {
        internal static Field[] importList(EvaluationContext context, ImportSharePointListAction action)
        {
            var project = context.Project;
            var parameters = context.ProjectContext.Parameters;
            var collection = context.CommonsContext.DataConnectors;
            var definition = action.DataConnectorDefinition;
            // The connector definition is resolved against both the shared connector collection
            // and the project's own connectors, using the current parameters.
            var dataConnectorDef = definition.GetDataConnector<SharePointDataConnector>(
                        collection,
                        project.DataConnectors,
                        context.ProjectContext.Parameters);
            // create the driver
            var options = new SharePointListImportDriverOptions(action, parameters);
            var driver = new SharePointListDriver(dataConnectorDef);

            // load the sharepoint list
            var result = FSharpAsync.RunSynchronously(
                    FSharpAsync.AwaitTask(driver.LoadDatasetAsync(options, context.CancellationToken)),
                    FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
            // The loaded result is converted into output fields by the action itself.
            return action.NewFields(result);
        }

        /// <summary>
        /// Builds an already completed Ply value. Its ActionResult takes the command's fields and
        /// warnings, followed by an empty Warning array and null.
        /// </summary>
        internal static global::Ply.Ply<ActionResult> commandActionResult(CommandResult result)
        {
            var warnings = result.Warnings;
            return new global::Ply.Ply<ActionResult>(new ActionResult(result.Dataset.Fields, warnings, 
                Array.Empty<global::Morph.CSContracts.Errors.Warning>(), null));
        }

        internal static global::System.Threading.Tasks.Task<ActionResult> executeCommand(
            EvaluationContext context, SharePointListCommandAction action)
        {
            // Ply runs the builder and exposes it as a Task. The caller has to await that Task to
            // get the ActionResult or see a failure.
            return global::Ply.TplPrimitives.runAsTask<ActionResult>(new CommandListBuilder(
                        context, action));
        }

        internal static global::Ply.Ply<ActionResult> exportActionResult(CommandResult result)
        {
            var warnings = result.Warnings;
            // Builds the same kind of ActionResult as commandActionResult, here for the export
            // path.
            return new global::Ply.Ply<ActionResult>(new ActionResult(result.Dataset.Fields, warnings, 
                Array.Empty<global::Morph.CSContracts.Errors.Warning>(), null));
        }

        internal static global::System.Threading.Tasks.Task<ActionResult> exportList(
            EvaluationContext context, ExportSharePointListAction action)
        {
            // Export follows the same builder pattern as executeCommand, with ExportListBuilder
            // holding the context and action.
            return global::Ply.TplPrimitives.runAsTask<ActionResult>(new ExportListBuilder(
                        context, action));
        }
        [global::System.Serializable]
        internal sealed partial class ExportListBuilder : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit,
        global::Ply.Ply<ActionResult>>
        {
            /// <summary>
            /// The context and action are kept as fields so the builder can use them when Ply
            /// invokes it.
            /// </summary>
            public EvaluationContext context;
            public ExportSharePointListAction action;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ExportListBuilder(EvaluationContext context, ExportSharePointListAction action)
            {
                this.context = context;
                this.action = action;
            }
        }
        [global::System.Serializable]
        internal sealed partial class ExportListContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit,
        global::Ply.Ply<ActionResult>>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<CommandResult> awt;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ExportListContinuation(System.Runtime.CompilerServices.TaskAwaiter<CommandResult> awt)
            {
                this.awt = awt;
            }
        }
        [global::System.Serializable]
        internal sealed partial class CommandListBuilder : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit,
        global::Ply.Ply<ActionResult>>
        {
            /// <summary>
            /// The context and action are captured here, in the same way as in ExportListBuilder.
            /// </summary>
            public EvaluationContext context;
            public SharePointListCommandAction action;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CommandListBuilder(EvaluationContext context, SharePointListCommandAction action)
            {
                this.context = context;
                this.action = action;
            }
        }
        [global::System.Serializable]
        internal sealed partial class CommandListContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit,
        global::Ply.Ply<ActionResult>>
        {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<CommandResult> awt;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CommandListContinuation(System.Runtime.CompilerServices.TaskAwaiter<CommandResult> awt)
            {
                this.awt = awt;
            }
        }
    }
}
