using System;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// Awaitable command whose sender waits on a task completed by whoever handles the command.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.AbstractClass]
    public abstract class AwaitableCommandBase<TDataResult> : AwaitableCommandBase
    {
        /// <summary>
        /// The sender awaits this source's task, so every handling path must complete it or the
        /// sender waits forever.
        /// </summary>
        internal TaskCompletionSource<AwaitableCommandResult<TDataResult>> taskCompletionSource;

        public override void TrySetException(Exception e) => this.taskCompletionSource?.TrySetException(e);

        /// <summary>Completes the sender's task with the handler's result (a completed command stays as it is).</summary>
        public void TrySetResult(TDataResult data) =>
            this.taskCompletionSource?.TrySetResult(new AwaitableCommandResult<TDataResult> { data = data });

        /// <summary>Completes the sender's task as cancelled, for a command its sender gave up before it ran.</summary>
        public void TrySetCanceled() => this.taskCompletionSource?.TrySetCanceled();
    }
}
