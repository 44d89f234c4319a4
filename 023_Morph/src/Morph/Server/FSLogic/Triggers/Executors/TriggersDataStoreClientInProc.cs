/*
 * Runs the trigger data store client in-process. ForgetAsync puts its arguments into a struct
 * state machine and starts it on an AsyncTaskMethodBuilder. It then returns the builder's Task,
 * and the work itself runs inside ForgetAsyncStateMachine.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using FSharp.Data;
using IcedTasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers;
using System.IO;
using Morph.Server.FSLogic.Triggers.Executors;
using Microsoft.FSharp.Collections;
using App.Connectors;

namespace Morph.Server.FSLogic.Triggers.Executors
{
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class TriggersDataStoreClientInProc : ITriggersDataStoreClient
    {
        internal ITriggerDataPersistenceCoordinator triggerPersistenceCoordinator;

        public Task ForgetAsync(TriggerExecutorInstanceKey triggerInstanceId,
            TriggerExecutionId executionId, CancellationToken ct)
        {
            // default gives a zeroed struct, so every field must be set before Start, which runs
            // the first step on the caller's thread.
            var stateMachine = default(TriggerStoreStateMachines.ForgetAsyncStateMachine);
            stateMachine.@this = this;
            stateMachine.triggerInstanceId = triggerInstanceId;
            stateMachine.executionId = executionId;
            stateMachine.ct = ct;
            // The builder must exist before Start, because both Start and the returned Task come
            // from it.
            stateMachine.Data.MethodBuilder = AsyncTaskMethodBuilder.Create();
            stateMachine.Data.MethodBuilder.Start(ref stateMachine);
            // If the machine finished during Start, this Task may already be complete.
            return stateMachine.Data.MethodBuilder.Task;
        }

    }
}
