using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.FSContracts.Profiling.Domain;
using Ply;

namespace FieldProfiling
{
    internal static partial class ComparisonHelper
    {
        internal sealed partial class SortDatasetClosure
        {
            /// <summary>
            /// Sorts the dataset profile (None drops the sort) and awaits the new profile.
            /// </summary>
            public override Ply<Unit> Invoke(Unit unitVar)
            {
                TaskAwaiter<DatasetProfileInfo> awaiter = DatasetProfileInfoModule.applySorting(token, sortInfo, @this.datasetProfileInfo).GetAwaiter();
                return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<DatasetProfileInfo>, DatasetProfileInfo>(ref awaiter, new ProfileLoadContinuation(@this, awaiter));
            }
        }

        internal sealed partial class ProfileLoadContinuation
        {
            /// <summary>The sorted profile becomes the view's profile.</summary>
            public override Ply<Unit> Invoke(Unit unitVar)
            {
                @this.datasetProfileInfo = profileAwaiter.GetResult();
                return TplPrimitives.zero;
            }
        }
    }
}
