/*
 * Runs a Pipedrive import action asynchronously as a chain of F# Ply closures. RunImportAsync
 * passes an ImportStartClosure to the Ply task runner. That closure gets the Pipedrive connector
 * from the evaluation context and chooses a deals option only when the entity is Deals. It then
 * creates a PipedriveDriver and runs ImportDealsClosure inside a try/finally whose finally step is
 * a DisposeDriverClosure holding the same driver. The other closures hold the action, cancellation
 * token, driver and task awaiters as public fields between steps.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.Pipedrive;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class PipedriveImportRunner
{
    /// <summary>
    /// The result holds only the action's new fields: the string and Warning arrays are empty and
    /// the last argument is null.
    /// </summary>
    internal static Ply.Ply<ActionResult> CreateResultPly(ImportPipedriveAction action, Field[] input)
    {
        return new Ply.Ply<ActionResult>(new ActionResult(action.NewFields(input), Array.Empty<string>(), Array.Empty<Warning>(), null));
    }

    /// <summary>
    /// The returned Task completes with the ActionResult produced by the closure chain that starts
    /// at ImportStartClosure.
    /// </summary>
    internal static Task<ActionResult> RunImportAsync(EvaluationContext context, ImportPipedriveAction action)
    {
        return Ply.TplPrimitives.runAsTask<ActionResult>(new ImportStartClosure(context, action));
    }

    [Serializable]
    internal sealed partial class FetchFieldsClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// Holds the action and an awaiter on a Field[] task for use when this closure is invoked.
        /// </summary>
        public ImportPipedriveAction Action;
        public TaskAwaiter<Field[]> Awaiter;

        internal FetchFieldsClosure(ImportPipedriveAction action, TaskAwaiter<Field[]> awaiter)
        {
            Action = action;
            Awaiter = awaiter;
        }
    }

    [Serializable]
    internal sealed class ImportDealsClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// Captured state that Invoke passes unchanged to RunImportCore; DealsOption is null unless
        /// the action's entity is Deals.
        /// </summary>
        public EvaluationContext Context;
        public ImportPipedriveAction Action;
        public CancellationToken CancelToken;
        public PipedriveImportDealsOption? DealsOption;
        public PipedriveDriver Driver;

        internal ImportDealsClosure(EvaluationContext context, ImportPipedriveAction action, CancellationToken cancellationToken, PipedriveImportDealsOption? dealsOption, PipedriveDriver driver)
        {
            Context = context;
            Action = action;
            CancelToken = cancellationToken;
            DealsOption = dealsOption;
            Driver = driver;
        }

        /// <summary>
        /// The Unit argument is ignored; this is the body that runs inside tryFinally.
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            return PipedriveImportRunner.RunImportCore(Context, Action, CancelToken, DealsOption, Driver);
        }
    }

    [Serializable]
    internal sealed class ImportStartClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        public EvaluationContext Context;
        public ImportPipedriveAction Action;

        internal ImportStartClosure(EvaluationContext context, ImportPipedriveAction action)
        {
            Context = context;
            Action = action;
        }

        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            PipedriveDriver driver;
            // The token is read from the context once and passed along to the later steps.
            CancellationToken cancellationToken = Context.CancellationToken;
            // RequireConnector gets the Pipedrive connector for this action from the context
            // before any driver exists.
            PipedriveDataConnector conn = Context.RequireConnector<PipedriveDataConnector>(Action);
            PipedriveImportDealsOption? dealsOption;
            // Only deal imports use the deals option; every other entity gets null, so later steps
            // see no option.
            switch (Action.Entity)
            {
                case PipedriveEntity.Deals:
                    dealsOption = Action.ImportDealsOption;
                    break;
                default:
                    dealsOption = null;
                    break;
            }
            // The driver is created before tryFinally so that the body and the disposal closure
            // share the same instance.
            driver = new PipedriveDriver(conn);
            // tryFinally runs the import body and then DisposeDriverClosure, also when the body
            // fails, so the driver lives only as long as this one import.
            return Ply.TplPrimitives.tryFinally<ActionResult>(
                new ImportDealsClosure(Context, Action, cancellationToken, dealsOption, driver),
                new DisposeDriverClosure(driver));
        }
    }

    [Serializable]
    internal sealed partial class DisposeDriverClosure : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// The same driver instance that ImportStartClosure.Invoke created and passed to the import
        /// body.
        /// </summary>
        public PipedriveDriver Driver;

        internal DisposeDriverClosure(PipedriveDriver driver)
        {
            Driver = driver;
        }
    }

    [Serializable]
    internal sealed partial class AwaitedIdClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        /// <summary>
        /// Carries the import state, with driver and token, together with an awaiter on a task that
        /// yields a nullable long.
        /// </summary>
        public ImportPipedriveAction Action;
        public CancellationToken CancelToken;
        public PipedriveImportDealsOption? DealsOption;
        public PipedriveDriver Driver;
        public TaskAwaiter<long?> Awaiter;

        internal AwaitedIdClosure(ImportPipedriveAction action, CancellationToken cancellationToken, PipedriveImportDealsOption? dealsOption, PipedriveDriver driver, TaskAwaiter<long?> awaiter)
        {
            Action = action;
            CancelToken = cancellationToken;
            DealsOption = dealsOption;
            Driver = driver;
            Awaiter = awaiter;
        }
    }
}
