// The steps of PipedriveImportRunner.cs that it names without a body: RunImportCore and the closures it awaits through.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Pipedrive;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class PipedriveImportRunner
{
    /// <summary>
    /// Finds the id of the filter the action names in Filter mode (no filter otherwise), then reads the entity.
    /// </summary>
    internal static Ply.Ply<ActionResult> RunImportCore(EvaluationContext context, ImportPipedriveAction action, CancellationToken cancellationToken, PipedriveImportDealsOption? dealsOption, PipedriveDriver driver)
    {
        string filterName = action.ImportMode == PipedriveImportMode.Filter ? action.FilterName.GetTextValue(context.Model.Parameters, action.FirstInput) : null;
        TaskAwaiter<long?> awaiter = driver.ResolveFilterByName(action.Entity, filterName, cancellationToken).GetAwaiter();
        return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<long?>, long?>(ref awaiter, new AwaitedIdClosure(action, cancellationToken, dealsOption, driver, awaiter));
    }

    internal sealed partial class AwaitedIdClosure
    {
        /// <summary>
        /// Reads every attribute, or only the action's attributes, with the filter and the deals option.
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            long? filterId = Awaiter.GetResult();
            Task<Field[]> read = Action.ImportAllAttributes
                ? Driver.GetAll(Action.Entity, filterId, DealsOption, null, CancelToken)
                : Driver.GetFiltered(Action.Entity, Action.Attributes, filterId, DealsOption, null, CancelToken);
            TaskAwaiter<Field[]> awaiter = read.GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new FetchFieldsClosure(Action, awaiter));
        }
    }

    internal sealed partial class FetchFieldsClosure
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            return CreateResultPly(Action, Awaiter.GetResult());
        }
    }

    internal sealed partial class DisposeDriverClosure
    {
        public override Unit Invoke(Unit unit)
        {
            ((IDisposable)Driver).Dispose();
            return null;
        }
    }
}
