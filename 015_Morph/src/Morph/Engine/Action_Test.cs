/*
 * Builds action results for test actions. Run hands a RunClosure to runAsTask to get a Task.
 * RunClosure resolves the data connector, creates a TestActionDispatcher, and passes tryFinally a
 * RunBodyClosure, which calls fcb, plus a DisposeClosure. Both closures hold that same dispatcher.
 * ToActionResult wraps a CommandResult's fields and warnings in an ActionResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine.Localization;
using Morph.Engine.StateOperations;
using Morph.Engine.TransformationPipeline;
using Morph.Engine.Types;
using Morph.DataServices;
using Morph.DataDrivers.TestAction;
using Ply;
using StateOperations = Morph.Engine.StateOperations.StateOperations;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;

namespace Morph.Engine
{
    internal static partial class Test
    {
        /// <summary>
        /// Ignores both arguments and always returns the fields of DatasetModule.empty.
        /// </summary>
        internal static Field[] GetOutputFields(EvaluationContext a, TestAAction b) => Morph.DataServices.DatasetModule.empty.Fields;

        internal static Ply<ActionResult> ToActionResult(CommandResult cr)
        {
            // Warnings pass through unchanged, while the third ActionResult argument is always a
            // new empty Warning array and the fourth is null.
            var warnings = cr.Warnings;
            // Builds the Ply directly from a value, so nothing is awaited here.
            return new Ply<ActionResult>(new ActionResult(cr.Dataset.Fields, warnings, new Warning[0], null));
        }

        /// <summary>
        /// The returned Task comes from runAsTask running the RunClosure.
        /// </summary>
        internal static System.Threading.Tasks.Task<ActionResult> Run(EvaluationContext context, TestBAction action) => 
            TplPrimitives.runAsTask<ActionResult>(new Test.RunClosure(context, action));
        
        [Serializable]
        internal sealed class RunClosure : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public EvaluationContext context;

            public TestBAction action;

            [System.Diagnostics.DebuggerNonUserCode]
            internal RunClosure(EvaluationContext a, TestBAction b)
            {
                this.context = a;
                this.action = b;
            }

            public override Ply<ActionResult> Invoke(Unit _arg)
            {
                var project = context.Model.Project;
                var token = context.CancellationToken;
                var connectors = context.RunSessionConfig.SharedConnectorSet;
                // The connector is looked up when the closure is invoked, from the shared
                // connector set, the project's connectors and the module parameters. If this call
                // throws, no dispatcher has been created yet.
                var connector = this.action.DataConnectorDefinition.GetDataConnector(connectors, project.DataConnectors, ((ActionBase)this.action).Module.Parameters);
                var disposable = new TestActionDispatcher();
                // The dispatcher is created just before this call and handed to both closures, so
                // the finalizer gets the instance the body used.
                return TplPrimitives.tryFinally<ActionResult>(new Test.RunBodyClosure(this.action, token, connector, disposable), new Test.DisposeClosure(disposable));
            }
        }

        [Serializable]
        internal sealed class RunBodyClosure : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public TestBAction action;

            public CancellationToken token;

            public DataConnectorBase connector;

            public TestActionDispatcher disposable;

            [System.Diagnostics.DebuggerNonUserCode]
            internal RunBodyClosure(TestBAction a, CancellationToken b, DataConnectorBase c, TestActionDispatcher d)
            {
                action = a;
                token = b;
                connector = c;
                disposable = d;
            }

            public override Ply<ActionResult> Invoke(Unit _arg)
            {
                // Forwards the values captured at construction.
                return Test.fcb(this.action, this.token, this.connector, this.disposable);
            }
        }

        [Serializable]
        internal sealed partial class DisposeClosure : FSharpFunc<Unit, Unit>
        {
            /// <summary>
            /// This is the same dispatcher instance the matching RunBodyClosure holds.
            /// </summary>
            public TestActionDispatcher disposable;

            [System.Diagnostics.DebuggerNonUserCode]
            internal DisposeClosure(TestActionDispatcher a)
            {
                this.disposable = a;
            }
        }


        [Serializable]
    internal sealed partial class AwaitClosure : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply<ActionResult>>
        {
            /// <summary>
            /// Holds the awaiter passed in at construction.
            /// </summary>
            public System.Runtime.CompilerServices.TaskAwaiter<CommandResult> awt;

            [System.Diagnostics.DebuggerNonUserCode]
            internal AwaitClosure(System.Runtime.CompilerServices.TaskAwaiter<CommandResult> a)
            {
                awt = a;
            }
        }
    }
}
