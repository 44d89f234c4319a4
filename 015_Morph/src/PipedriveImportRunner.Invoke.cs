// The Invoke bodies of the closures declared in PipedriveImportRunner.cs.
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
    /// Resolves the filter first (only Filter mode names one; a blank name is no filter), then
    /// imports the entity through AwaitedIdClosure.
    /// </summary>
    internal static Ply.Ply<ActionResult> RunImportCore(EvaluationContext context, ImportPipedriveAction action, CancellationToken cancellationToken, PipedriveImportDealsOption? dealsOption, PipedriveDriver driver)
    {
        string filterName = action.ImportMode == PipedriveImportMode.Filter
            ? action.FilterName.GetTextValue(context.Model.Parameters, action.FirstInput)
            : null;
        TaskAwaiter<long?> awaiter = driver.ResolveFilterByName(action.Entity, filterName, cancellationToken).GetAwaiter();
        return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<long?>, long?>(ref awaiter, new AwaitedIdClosure(action, cancellationToken, dealsOption, driver, awaiter));
    }

    partial class AwaitedIdClosure
    {
        /// <summary>
        /// Reads every attribute of the entity, or only the chosen ones, under the resolved filter.
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            long? filterId = Awaiter.GetResult();
            Task<Field[]> fetch = Action.ImportAllAttributes
                ? Driver.GetAll(Action.Entity, filterId, DealsOption, null, CancelToken)
                : Driver.GetFiltered(Action.Entity, Action.Attributes, filterId, DealsOption, null, CancelToken);
            TaskAwaiter<Field[]> awaiter = fetch.GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new FetchFieldsClosure(Action, awaiter));
        }
    }

    partial class FetchFieldsClosure
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            return CreateResultPly(Action, Awaiter.GetResult());
        }
    }

    partial class DisposeDriverClosure
    {
        /// <summary>
        /// The finally part of the driver's use block: disposes the driver when there is one.
        /// </summary>
        public override Unit Invoke(Unit unit)
        {
            if (Driver != null)
                Driver.Dispose();
            return null;
        }
    }
}
