using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Ply;

namespace Morph.FSContracts.Profiling.Domain {
    public static partial class DatasetProfileInfoModule {

        static Ply<TResult> AwaitThen<TAwaiter, TResult>(TAwaiter awaiter, FSharpFunc<Unit, Ply<TResult>> continuation)
            where TAwaiter : ICriticalNotifyCompletion {
            return TplPrimitives.Binder<TResult>.Await<TAwaiter, Unit>(ref awaiter, continuation);
        }

        internal sealed partial class ApplySortingClosure {
            /// <summary>
            /// No sort info clears the sorting and shows the filtered rows in their own order; a
            /// sort info gets its sorting and view first, then makes the new record.
            /// </summary>
            public override Ply<DatasetProfileInfo> Invoke(Unit unitVar) {
                if (newSortInfo == null)
                    return ApplySortState(datasetProfileInfo, null, calculateViewVector(token, datasetProfileInfo.filterVector, null));

                var awaiter = TplPrimitives.runAsTask(new SortAndViewClosure(token, datasetProfileInfo, newSortInfo.Value)).GetAwaiter();
                return AwaitThen(awaiter, new SortingContinuation(datasetProfileInfo, awaiter));
            }
        }

        internal sealed partial class SortingContinuation {
            public override Ply<DatasetProfileInfo> Invoke(Unit unitVar) {
                var sortAndView = Awaiter.GetResult();
                return ApplySortState(datasetProfileInfo, sortAndView.Item1, sortAndView.Item2);
            }
        }

        internal sealed partial class SortAndViewClosure {
            /// <summary>
            /// A sorting already computed for the same field and order is taken from the cache;
            /// otherwise the field's rows are sorted on the thread pool.
            /// </summary>
            public override Ply<Tuple<FSharpOption<DatasetSorting>, FSharpOption<int[]>>> Invoke(Unit unitVar) {
                FSharpOption<DatasetSorting> cached = MapModule.TryFind(sortInfo.fieldIndex, datasetProfileInfo.cachedSortings);
                if (cached != null && cached.Value.sortInfo.Equals(sortInfo))
                    return ComputeSortAndView(token, datasetProfileInfo, sortInfo, FSharpOption<int[]>.Some(cached.Value.sortVector));

                var awaiter = SortRowIndicesAsync(token, datasetProfileInfo.originalFields[sortInfo.fieldIndex], sortInfo.sortOrder).GetAwaiter();
                return AwaitThen(awaiter, new ViewVectorContinuation(token, datasetProfileInfo, sortInfo, awaiter));
            }
        }

        internal sealed partial class ViewVectorContinuation {
            public override Ply<Tuple<FSharpOption<DatasetSorting>, FSharpOption<int[]>>> Invoke(Unit unitVar) {
                return ComputeSortAndView(token, datasetProfileInfo, sortInfo, Awaiter.GetResult());
            }
        }
    }
}
