using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.Triggers;
using UnitTaskData = IcedTasks.TaskBase.TaskBaseStateMachineData<Microsoft.FSharp.Core.Unit, System.Runtime.CompilerServices.AsyncTaskMethodBuilder>;

namespace Morph.Server.FSLogic.Triggers.Executors
{
    /// <summary>
    /// The data store client of executors hosted in the server itself: each call goes straight to the server's trigger
    /// data persistence coordinator.
    /// </summary>
    public partial class TriggersDataStoreClientInProc
    {
        public TriggersDataStoreClientInProc(ITriggerDataPersistenceCoordinator triggerPersistenceCoordinator)
        {
            this.triggerPersistenceCoordinator = triggerPersistenceCoordinator;
        }

        public Task<Guid> RememberAsync(TriggerExecutorInstanceKey triggerInstanceId, TriggerExecutionId triggerExecutionId, string rawString, CancellationToken ct) =>
            this.triggerPersistenceCoordinator.RememberAsync(triggerInstanceId, triggerExecutionId, rawString, ct);

        public Task<DataStoreRecallResult> TryRecall(TriggerExecutorInstanceKey triggerInstanceId, TriggerExecutionId triggerExecutionId, Guid etag, CancellationToken ct) =>
            this.triggerPersistenceCoordinator.TryRecallAsync(triggerInstanceId, triggerExecutionId, etag, ct);
    }

    internal static class TriggerStoreStateMachines
    {
        /// <summary>
        /// ForgetAsync: awaits the coordinator's forget and completes with it.
        /// </summary>
        internal struct ForgetAsyncStateMachine : IAsyncStateMachine
        {
            public UnitTaskData Data;
            public int ResumptionPoint;
            public TriggersDataStoreClientInProc @this;
            public TriggerExecutorInstanceKey triggerInstanceId;
            public TriggerExecutionId executionId;
            public CancellationToken ct;
            private TaskAwaiter awaiter;

            public void MoveNext()
            {
                try
                {
                    if (this.ResumptionPoint == 0)
                    {
                        this.awaiter = this.@this.triggerPersistenceCoordinator.ForgetAsync(this.triggerInstanceId, this.executionId, this.ct).GetAwaiter();
                        if (!this.awaiter.IsCompleted)
                        {
                            this.ResumptionPoint = 1;
                            this.Data.MethodBuilder.AwaitUnsafeOnCompleted(ref this.awaiter, ref this);
                            return;
                        }
                    }

                    this.awaiter.GetResult();
                    this.Data.MethodBuilder.SetResult();
                }
                catch (Exception ex)
                {
                    this.Data.MethodBuilder.SetException(ex);
                }
            }

            public void SetStateMachine(IAsyncStateMachine stateMachine) => this.Data.MethodBuilder.SetStateMachine(stateMachine);
        }
    }
}
