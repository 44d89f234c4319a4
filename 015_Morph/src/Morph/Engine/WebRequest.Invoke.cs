// The Invoke bodies of the closures declared in WebRequest.cs, and the ExecuteWithDriver steps its
// body closures call.
namespace Morph.Engine
{
    using Ply;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.DataDrivers.WebRequests;
    using Morph.Engine.Types;
    using Morph.FSContracts;
    using Microsoft.FSharp.Core;
    using Unit = Microsoft.FSharp.Core.Unit;

    internal static partial class WebRequest
    {
        /// <summary>
        /// Sends the action's one request through the driver; the result is built once the response
        /// fields arrive.
        /// </summary>
        internal static Ply<ActionResult> ExecuteWithDriver(EvaluationContext context, WebRequestAction action, WebRequestValidationContext webRequestValidationContext, WebRequestDriver driver)
        {
            Morph.DataDrivers.WebRequests.WebRequest webRequest = WebRequestBuilder.Build(action, context.Model.Project, (action).FirstInput);
            TaskAwaiter<Field[]> awt = driver.Execute(webRequest, webRequestValidationContext, context.CancellationToken).GetAwaiter();
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awt, new WebRequestResultClosure(context, action, webRequestValidationContext, awt));
        }

        /// <summary>
        /// Sends one request per row of the action's sequence, in parallel or one after the other,
        /// and builds the result from the responses in row order.
        /// </summary>
        internal static Ply<ActionResult> ExecuteWithDriver(EvaluationContext context, IterateWebRequestAction action, int length, WebRequestValidationContext webRequestValidationContext, WebRequestDriver driver)
        {
            IEnumerable<Morph.DataDrivers.WebRequests.WebRequest> sequence = IterateWebRequestBuilder.BuildSequence(action, context.Model.Project);
            Func<ParallelProcessingContext, Morph.DataDrivers.WebRequests.WebRequest, int, Task> parallelProcessing = ParallelProcessing.ProcessRequest;
            FSharpFunc<Morph.DataDrivers.WebRequests.WebRequest, Task<Field[]>> sequentialProcessing = new SequentialProcessingFunc(context, webRequestValidationContext, driver);
            TaskAwaiter<Field[]> awt = TplPrimitives.runAsTask<Field[]>(new IterateProcessingClosure(context, action, length, webRequestValidationContext, driver, parallelProcessing, sequentialProcessing, sequence)).GetAwaiter();
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awt, new IterateResultClosure(action, webRequestValidationContext, awt));
        }

        /// <summary>
        /// Sends the import's request through its driver; the result is built once the fields arrive.
        /// </summary>
        internal static Ply<ActionResult> ExecuteWithDriver(EvaluationContext context, ImportWebApiAction action, Morph.DataDrivers.WebRequests.WebRequest webRequest, WebRequestValidationContext webRequestValidationContext, ImportWebApiDriver driver)
        {
            TaskAwaiter<Field[]> awt = driver.Execute(webRequest, webRequestValidationContext, context.CancellationToken).GetAwaiter();
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awt, new ImportWebApiResultClosure(action, webRequestValidationContext, awt));
        }

        /// <summary>
        /// Runs the requests one after the other and appends their fields in that order.
        /// </summary>
        private static async Task<Field[]> RunSequentially(EvaluationContext context, IEnumerable<Morph.DataDrivers.WebRequests.WebRequest> sequence, FSharpFunc<Morph.DataDrivers.WebRequests.WebRequest, Task<Field[]>> sequentialProcessing)
        {
            var results = new List<Field[]>();
            foreach (Morph.DataDrivers.WebRequests.WebRequest request in sequence)
            {
                results.Add(await sequentialProcessing.Invoke(request).ConfigureAwait(false));
            }
            return Morph.DataServices.DatasetModule.appendMany(context.CancellationToken, results);
        }

        partial class IterateResultClosure
        {
            public override Ply<ActionResult> Invoke(Unit unit)
            {
                return BuildActionResult(action, webRequestValidationContext, awt.GetResult());
            }
        }

        partial class IterateProcessingClosure
        {
            /// <summary>
            /// In parallel, every request fills the result slot of its row (one slot per row of the
            /// action's row count) and the slots are appended once all have finished; otherwise the
            /// requests run in turn.
            /// </summary>
            public override Ply<Field[]> Invoke(Unit unit)
            {
                if (action.SendRequestsInParallel)
                {
                    var parallelProcessingContext = new ParallelProcessingContext(context, driver, new Field[length][], webRequestValidationContext);
                    Task all = Task.WhenAll(sequence.Select((request, i) => parallelProcessing(parallelProcessingContext, request, i)).ToArray());
                    TaskAwaiter allAwaiter = all.GetAwaiter();
                    return TplPrimitives.Binder<Field[]>.Await<TaskAwaiter, Unit>(ref allAwaiter, new ParallelCompletionClosure(context, parallelProcessingContext, allAwaiter));
                }
                TaskAwaiter<Field[]> awt = RunSequentially(context, sequence, sequentialProcessing).GetAwaiter();
                return TplPrimitives.Binder<Field[]>.Await<TaskAwaiter<Field[]>, Field[]>(ref awt, new FieldsAwaitClosure(awt));
            }
        }

        partial class ParallelCompletionClosure
        {
            public override Ply<Field[]> Invoke(Unit unit)
            {
                awt.GetResult();
                return CombineParallelResults(context, parallelProcessingContext, null);
            }
        }

        partial class FieldsAwaitClosure
        {
            public override Ply<Field[]> Invoke(Unit unit)
            {
                return new Ply<Field[]>(awt.GetResult());
            }
        }

        partial class IterateWebRequestCleanup
        {
            /// <summary>
            /// The finally part of the driver's use block: disposes the driver when there is one.
            /// </summary>
            public override Unit Invoke(Unit unit)
            {
                if (disposable != null)
                    disposable.Dispose();
                return null;
            }
        }

        partial class ImportWebApiCleanup
        {
            public override Unit Invoke(Unit unit)
            {
                if (disposable != null)
                    disposable.Dispose();
                return null;
            }
        }

        partial class ImportWebApiResultClosure
        {
            public override Ply<ActionResult> Invoke(Unit unit)
            {
                return BuildActionResult(action, webRequestValidationContext, awt.GetResult());
            }
        }

        partial class WebRequestCleanup
        {
            public override Unit Invoke(Unit unit)
            {
                if (disposable != null)
                    disposable.Dispose();
                return null;
            }
        }

        partial class WebRequestResultClosure
        {
            public override Ply<ActionResult> Invoke(Unit unit)
            {
                return BuildActionResult(context, action, webRequestValidationContext, awt.GetResult());
            }
        }

        partial class ParallelRequestClosure
        {
            /// <summary>
            /// Sends one request through the shared driver; its fields go to the request's own slot.
            /// </summary>
            public override Ply<Unit> Invoke(Unit unit)
            {
                TaskAwaiter<Field[]> awt = parallelProcessingContext.Driver.Execute(webRequest, parallelProcessingContext.ValidationContext, parallelProcessingContext.Context.CancellationToken).GetAwaiter();
                return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<Field[]>, Field[]>(ref awt, new ParallelRequestResultClosure(parallelProcessingContext, i, awt));
            }
        }

        partial class ParallelRequestResultClosure
        {
            public override Ply<Unit> Invoke(Unit unit)
            {
                parallelProcessingContext.Results[i] = awt.GetResult();
                return new Ply<Unit>(null);
            }
        }

        partial class SequentialRequestClosure
        {
            public override Ply<Field[]> Invoke(Unit unit)
            {
                TaskAwaiter<Field[]> awt = driver.Execute(webRequest, webRequestValidationContext, context.CancellationToken).GetAwaiter();
                return TplPrimitives.Binder<Field[]>.Await<TaskAwaiter<Field[]>, Field[]>(ref awt, new SequentialResultClosure(awt));
            }
        }

        partial class SequentialResultClosure
        {
            public override Ply<Field[]> Invoke(Unit unit)
            {
                return new Ply<Field[]>(awt.GetResult());
            }
        }
    }
}
