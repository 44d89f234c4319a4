/*
 * Gathers profiled fields through one shared BlockingCollection. Each FieldProfileJob profiles one
 * field and adds it, ProfileWorkState runs the calculator's progress reporting over that same
 * collection, and CompletionSignal calls CompleteAdding when a task finishes. DrainToArray empties
 * what is left into an array. CompleteAdding must come after every job has added its field, since
 * BlockingCollection rejects Add once adding is complete.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.Profiling.Domain;
using FieldList = Microsoft.FSharp.Collections.FSharpList<Morph.FSContracts.Field>;
using DomainProfileCalculator = Morph.FSContracts.Profiling.Domain.FullTableProfileCalculator;

namespace FieldProfiling
{
    static class FieldDrainer
    {
        /// <summary>
        /// Prepends each taken field onto collected, then reverses, so the result lists earlier
        /// items first and new ones in take order. For example, with collected [a], taking b then c
        /// builds [c;b;a], which reverses to [a;b;c].
        /// </summary>
        internal static Field[] DrainToArray<TState>(TState state, FieldList collected, BlockingCollection<Field> fields)
        {
            while (true)
            {
                Field field = null;
                // TryTake without a timeout returns false as soon as the collection is empty, even
                // while producers are still adding, so this loop does not wait for completion.
                if (!fields.TryTake(out field))
                {
                    break;
                }
                collected = FieldList.Cons(field, collected);
            }
            return ListModule.ToArray(ListModule.Reverse(collected));
        }
        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class CompletionSignal
        {
            public readonly BlockingCollection<Field> processedFields;
            public CompletionSignal(BlockingCollection<Field> processedFields)
            {
                this.processedFields = processedFields;
            }
            /// <summary>
            /// Completes adding whatever the task's outcome, because the task argument is not read.
            /// </summary>
            internal void Complete(Task task) => processedFields.CompleteAdding();
        }
        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class ProfileWorkState
        {
            public readonly DomainProfileCalculator @this;
            public readonly CancellationToken token;
            public readonly BlockingCollection<Field> processedFields;
            public ProfileWorkState(DomainProfileCalculator @this, CancellationToken token, BlockingCollection<Field> processedFields)
            {
                this.@this = @this;
                this.token = token;
                this.processedFields = processedFields;
            }
            internal void Run(object state) => @this.ReportProgress(token, processedFields);
        }
        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class FieldProfileJob
        {
            public readonly CancellationToken token;
            public readonly BlockingCollection<Field> processedFields;
            public readonly Field Target;
            public FieldProfileJob(CancellationToken token, BlockingCollection<Field> processedFields, Field target)
            {
                this.token = token;
                this.processedFields = processedFields;
                this.Target = target;
            }
            /// <summary>
            /// The field is queued only after GetProfile returns, so if profiling throws, the field
            /// is never added.
            /// </summary>
            internal void ProfileAndQueue() {
            Target.GetProfile(token);
                processedFields.Add(Target);
            }
         }
    }
}
