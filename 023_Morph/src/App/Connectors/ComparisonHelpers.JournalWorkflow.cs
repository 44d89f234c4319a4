using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;

namespace App.Connectors
{
    internal static partial class ComparisonHelpers
    {
        /// <summary>
        /// The write computations of the journal backends: a batch written after the retry time of the
        /// state it follows, and the state of a write worked out by the retry rules of
        /// App.Connectors.JournalWorkflow.ComputeRetryState.
        /// </summary>
        internal static class JournalWorkflow
        {
            private static Ply<DatabaseBackedResult> awaitResult(Task<DatabaseBackedResult> task)
            {
                var awaiter = task.GetAwaiter();
                if (awaiter.IsCompleted)
                {
                    return new Ply<DatabaseBackedResult>(awaiter.GetResult());
                }
                return TplPrimitives.Binder<DatabaseBackedResult>.Await<TaskAwaiter<DatabaseBackedResult>, DatabaseBackedResult>(
                    ref awaiter, new global::App.Connectors.JournalWorkflow.AwaitBackendResultStart(awaiter));
            }

            private static async Task<DatabaseBackedResult> storeAsync(GenericDatabaseBackend backend, DatabaseBackedResult currentState, JournalEventFullRecord[] records, CancellationToken cancellationToken)
            {
                var result = await backend.repository.AddEventsAsync(cancellationToken, records);
                return await TplPrimitives.runAsTask(FSharpFunc<Unit, Ply<DatabaseBackedResult>>.FromConverter(_ =>
                    global::App.Connectors.JournalWorkflow.ComputeRetryState(backend, records, currentState, result)));
            }

            [Serializable]
            internal sealed class WriteDataComputation : FSharpFunc<Unit, Ply<DatabaseBackedResult>>
            {
                public GenericDatabaseBackend @this;
                public DatabaseBackedResult currentState;
                public JournalEventFullRecord[] records;
                public CancellationToken cancellationToken;

                internal WriteDataComputation(GenericDatabaseBackend @this, DatabaseBackedResult currentState, JournalEventFullRecord[] records, CancellationToken cancellationToken)
                {
                    this.@this = @this;
                    this.currentState = currentState;
                    this.records = records;
                    this.cancellationToken = cancellationToken;
                }

                public override Ply<DatabaseBackedResult> Invoke(Unit unitVar) => awaitResult(writeAsync());

                // A batch that follows a failed write waits for the time of the retry.
                private async Task<DatabaseBackedResult> writeAsync()
                {
                    if (currentState is DatabaseBackedResult.RetryMode retry && retry._nextRetryUtc > DateTime.UtcNow)
                    {
                        await Task.Delay(retry._nextRetryUtc - DateTime.UtcNow, cancellationToken);
                    }
                    return await @this.MaybeAddEventsAsync(currentState, records, cancellationToken);
                }
            }

            [Serializable]
            internal sealed class AddEventsComputation : FSharpFunc<Unit, Ply<DatabaseBackedResult>>
            {
                public GenericDatabaseBackend @this;
                public JournalEventFullRecord[] records;
                public CancellationToken cancellationToken;

                internal AddEventsComputation(GenericDatabaseBackend @this, JournalEventFullRecord[] records, CancellationToken cancellationToken)
                {
                    this.@this = @this;
                    this.records = records;
                    this.cancellationToken = cancellationToken;
                }

                public override Ply<DatabaseBackedResult> Invoke(Unit unitVar) => awaitResult(addAsync());

                // The backend keeps the state of its last write for the next.
                private async Task<DatabaseBackedResult> addAsync()
                {
                    var result = await @this.WriteData(@this._state, records, cancellationToken);
                    @this._state = result;
                    return result;
                }
            }

            [Serializable]
            internal sealed class InternalMaybeAddEventsComputation : FSharpFunc<Unit, Ply<DatabaseBackedResult>>
            {
                public InternalDatabaseBackend @this;
                public DatabaseBackedResult currentState;
                public JournalEventFullRecord[] records;
                public CancellationToken cancellationToken;

                internal InternalMaybeAddEventsComputation(InternalDatabaseBackend @this, DatabaseBackedResult currentState, JournalEventFullRecord[] records, CancellationToken cancellationToken)
                {
                    this.@this = @this;
                    this.currentState = currentState;
                    this.records = records;
                    this.cancellationToken = cancellationToken;
                }

                public override Ply<DatabaseBackedResult> Invoke(Unit unitVar) => awaitResult(storeAsync(@this, currentState, records, cancellationToken));
            }

            [Serializable]
            internal sealed class ExternalOdbcMaybeAddEventsComputation : FSharpFunc<Unit, Ply<DatabaseBackedResult>>
            {
                public ExternalOdbcDatabaseBackend @this;
                public DatabaseBackedResult currentState;
                public JournalEventFullRecord[] records;
                public CancellationToken cancellationToken;

                internal ExternalOdbcMaybeAddEventsComputation(ExternalOdbcDatabaseBackend @this, DatabaseBackedResult currentState, JournalEventFullRecord[] records, CancellationToken cancellationToken)
                {
                    this.@this = @this;
                    this.currentState = currentState;
                    this.records = records;
                    this.cancellationToken = cancellationToken;
                }

                public override Ply<DatabaseBackedResult> Invoke(Unit unitVar) => awaitResult(storeAsync(@this, currentState, records, cancellationToken));
            }
        }
    }
}
